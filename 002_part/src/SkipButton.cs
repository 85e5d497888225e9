/*
 * Skips the rest of a replay when its UI item is clicked, by calling finishReplay with true.
 */
using UnityEngine;

[System.Serializable]
public class SkipButton : MonoBehaviour
{
	private ReplayManager replayManager;
	private tk2dUIItem uiItem;

	public virtual void Start ()
	{
		replayManager = (ReplayManager)GameObject.FindObjectOfType(typeof(ReplayManager));
	}

	public virtual void Update ()
	{
	}

	public virtual void OnEnable ()
	{
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		// The handler is attached on enable and detached on disable, so a disabled button ignores
		// clicks.
		uiItem.OnClickUIItem += new System.Action<tk2dUIItem>(onClick);
	}

	public virtual void OnDisable ()
	{
		uiItem.OnClickUIItem -= new System.Action<tk2dUIItem>(onClick);
	}

	public virtual void onClick (tk2dUIItem item)
	{
		replayManager.finishReplay(true);
	}
}
