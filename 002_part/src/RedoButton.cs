/*
 * Toggles the redo panel open and closed on click and swaps the button sprite to match. Each frame
 * the button sits at its start position while the ReplayManager is recording and has a
 * stateForRedo, and is otherwise moved away by (-500,500,0). autoOpenPanel also plays the animated
 * border, which closePanel hides again.
 */
using UnityEngine;

[System.Serializable]
public class RedoButton : MonoBehaviour
{
	public bool isTouching;
	
	private tk2dUIItem uiItem;
	private ReplayManager replayManager;
	private Vector3 initialPosition;
	private bool isPanelOpen;
	private tk2dSprite buttonGraphic;
	private GameObject panel;
	private tk2dSpriteAnimator animatedBorder;
	private Config config;

	/// <summary>
	/// Length of the border's default clip in seconds, frame count over fps, e.g. 12 frames at 24
	/// fps give 0.5.
	/// </summary>
	public virtual float animationDuration {
		get {
			tk2dSpriteAnimationClip clip = animatedBorder.DefaultClip;
			return clip.frames.Length / clip.fps;
		}
	}

	public virtual void Start ()
	{
		config = (Config)GameObject.FindObjectOfType(typeof(Config));
		replayManager = (ReplayManager)GameObject.FindObjectOfType(typeof(ReplayManager));
		
		initialPosition = transform.position;
		
		buttonGraphic = (tk2dSprite)transform.Find("ButtonGraphic").GetComponent(typeof(tk2dSprite));
		panel = transform.Find("RedoPanel").gameObject;
		animatedBorder = (tk2dSpriteAnimator)GetComponentInChildren(typeof(tk2dSpriteAnimator));
		
		// Start begins closed. This relies on buttonGraphic, panel and animatedBorder being found
		// first, since closePanel uses all three.
		closePanel();
	}

	public virtual void Update ()
	{
		// The button is shifted rather than deactivated, so Update keeps running and can bring it
		// back when a redo state appears.
		if (replayManager.isRecording && replayManager.stateForRedo != null) {
			transform.position = initialPosition;
		} else {
			transform.position = initialPosition + new Vector3(-500,500,0);
		}
	}

	public virtual void OnEnable ()
	{
		// uiItem is fetched here, not in Start, because OnEnable runs first. OnDisable can remove
		// the handlers with new delegates because delegates for the same method on the same object
		// compare equal.
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		
		uiItem.OnClickUIItem += new System.Action<tk2dUIItem>(onClick);
		uiItem.OnUpUIItem += new System.Action<tk2dUIItem>(onUp);
		uiItem.OnDownUIItem += new System.Action<tk2dUIItem>(onDown);
	}

	public virtual void OnDisable ()
	{
		uiItem.OnClickUIItem -= new System.Action<tk2dUIItem>(onClick);
		uiItem.OnUpUIItem -= new System.Action<tk2dUIItem>(onUp);
		uiItem.OnDownUIItem -= new System.Action<tk2dUIItem>(onDown);
	}

	public virtual void onClick (tk2dUIItem item)
	{
		if (isPanelOpen) {
			closePanel();
		} else {
			openPanel();
		}
	}

	public virtual void onUp (tk2dUIItem item)
	{
		// isTouching is true only between a press and its release.
		isTouching = false;
	}

	public virtual void onDown (tk2dUIItem item)
	{
		isTouching = true;
	}

	public virtual void autoOpenPanel ()
	{
		openPanel();
		animatedBorder.gameObject.SetActive(true);
		animatedBorder.PlayFromFrame(0);
	}

	public virtual void openPanel ()
	{
		buttonGraphic.SetSprite("redo_button_down");
		panel.SetActive(true);
		isPanelOpen = true;
	}

	public virtual void closePanel ()
	{
		buttonGraphic.SetSprite("redo_button_up");
		panel.SetActive(false);
		isPanelOpen = false;
		animatedBorder.gameObject.SetActive(false);
	}
}
