/*
 * Shows an out-of-moves overview. On outOfMoves it sets the config's modal flag, tweens the camera
 * zoom to the configured value, and instantiates two TutorialCallout prefabs, one for the redo
 * button and one for the active moonster's pull bar. Coroutines attach and style each callout one
 * frame after creation. A redo event clears the modal flag and fires overviewDismissed.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

[System.Serializable]
public class TutorialRedoOverview : MonoBehaviour
{
	private bool isDismissed;
	private RedoBuyButton redoButton;
	private ZoomAndPan zoomAndPan;
	private PullBar pullBar;
	private TutorialCallout redoButtonCallout;
	private TutorialCallout pullBarCallout;
	private Config config;

	public virtual void Start()
	{
		EventManager.subscribe("outOfMoves", (() => this.show()), this);
		EventManager.subscribe("redo", (() => this.hide()), this);

		this.redoButton = (RedoBuyButton) Object.FindObjectOfType(typeof(RedoBuyButton));
		this.zoomAndPan = (ZoomAndPan) Object.FindObjectOfType(typeof(ZoomAndPan));
		Moonster activeMoonster = ((TutorialLogic) Object.FindObjectOfType(typeof(TutorialLogic))).activeMoonster;
		// The pull bar is searched among the children of the active moonster's parent, using the
		// moonster TutorialLogic found in its Awake.
		this.pullBar = (PullBar) activeMoonster.transform.parent.GetComponentInChildren(typeof(PullBar));
		this.config = (Config) Object.FindObjectOfType(typeof(Config));
	}

	public virtual void Update()
	{
	}

	public virtual void show()
	{
		this.config.modalPopupActive = true;
		HOTween.To(this.zoomAndPan.cameraComponent, this.config.camera_motion_zoom_time, new TweenParms().Prop("ZoomFactor", this.config.camera_motion_zoom));

		this.redoButtonCallout = (TutorialCallout) ((GameObject) Object.Instantiate(Resources.Load("TutorialCallout") as GameObject)).GetComponent(typeof(TutorialCallout));
		this.StartCoroutine(this.setupRedoButtonCallout());

		this.pullBarCallout =  (TutorialCallout) ((GameObject) Object.Instantiate(Resources.Load("TutorialCallout") as GameObject)).GetComponent(typeof(TutorialCallout));
		this.StartCoroutine(this.setupPullBarCallout());
	}

	public virtual IEnumerator setupRedoButtonCallout()
	{
		// Waits one frame after instantiation before the callout is parented under the redo button
		// and given its position, scale, layer and text.
		yield return null;

		this.redoButtonCallout.transform.parent = this.redoButton.transform;
		this.redoButtonCallout.transform.localPosition = new Vector3(370, -44, -3);
		this.redoButtonCallout.sprite.scale = new Vector3(0.5f, 0.5f, 1.0f);
		this.redoButtonCallout.textHolder.scale = new Vector3(0.3f, 0.3f, 1.0f);

		this.redoButtonCallout.textHolder.gameObject.layer = 8;
		this.redoButtonCallout.gameObject.layer = 8;
		this.redoButtonCallout.updateText("Redo bad moves");
	}

	public virtual IEnumerator setupPullBarCallout()
	{
		yield return null;

		this.pullBarCallout.transform.parent = this.pullBar.transform;
		this.pullBarCallout.transform.localPosition = new Vector3(170, 0, -3);
		// Only x of the text holder's local position is zeroed; y and z keep their prefab values.
		Vector3 textPosition = this.pullBarCallout.textHolder.transform.localPosition;
		textPosition.x = 0;
		this.pullBarCallout.textHolder.transform.localPosition = textPosition;
		this.pullBarCallout.sprite.scale = new Vector3(0.4f, 0.4f, 1.0f);
		this.pullBarCallout.textHolder.scale = new Vector3(0.25f, 0.25f, 1.0f);
		this.pullBarCallout.textHolder.gameObject.layer = 0;
		this.pullBarCallout.gameObject.layer = 0;
		this.pullBarCallout.updateText("Out of moves");
	}

	public virtual void hide()
	{
		// Dismissal only clears the modal flag and notifies listeners; the callouts stay as they
		// are.
		this.config.modalPopupActive = false;
		EventManager.trigger("overviewDismissed");
	}

}
