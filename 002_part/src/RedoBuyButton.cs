/*
 * Button that sells a redo while a replay is recording and a redo state exists, otherwise shifted
 * off by (-500,500,0) each frame. A click pays the current price through CurrencyManager. On
 * success it disables its own input, activates the redo, aborts the pending turn finish and shows
 * the RedoScreen; the "redoScreenDone" event re-enables input afterwards. Other events show or
 * hide an optional pointing finger that slides back and forth, and switch a free-price override.
 */
using UnityEngine;

[System.Serializable]
public class RedoBuyButton : MonoBehaviour
{
	public bool isTouching;
	
	private tk2dUIItem uiItem;
	private ReplayManager replayManager;
	private EndTurnLogic endTurnLogic;
	private RedoScreen redoScreen;
	private int price;
	private tk2dTextMesh priceLabel;
	private Config config;
	private TutorialLogic tutorialLogic;
	private tk2dSpriteAnimator animatedBorder;
	private Vector3 initialPosition;
	private tk2dUITweenItem tween;
	private Transform redoFinger;
	private Holoville.HOTween.Tweener fingerAnimation;
	private Vector3 originalFingerPosition;
	private bool fingerAnimating;
	private bool overrideToFreePrice;

	public virtual float animationDuration {
		get {
			tk2dSpriteAnimationClip clip = animatedBorder.DefaultClip;
			return clip.frames.Length / clip.fps;
		}
	}

	public virtual void Start ()
	{
		initialPosition = transform.position;
		
		config = (Config)GameObject.FindObjectOfType(typeof(Config));
		replayManager = (ReplayManager)GameObject.FindObjectOfType(typeof(ReplayManager));
		endTurnLogic = (EndTurnLogic)GameObject.FindObjectOfType(typeof(EndTurnLogic));
		tutorialLogic = (TutorialLogic)GameObject.FindObjectOfType(typeof(TutorialLogic));
		redoScreen = (RedoScreen)GameObject.FindObjectOfType(typeof(RedoScreen));
		
		priceLabel = (tk2dTextMesh)transform.Find("PriceLabel").GetComponent(typeof(tk2dTextMesh));
		animatedBorder = (tk2dSpriteAnimator)GetComponentInChildren(typeof(tk2dSpriteAnimator));
		tween = (tk2dUITweenItem)GetComponent(typeof(tk2dUITweenItem));
		
		animatedBorder.gameObject.SetActive(false);
		
		// Re-running OnEnable after the redo screen restores the tween and the click handlers that
		// the successful purchase removed.
		EventManager.subscribe("redoScreenDone",delegate(object arg) { OnEnable(); }, this);
		EventManager.subscribe("showRedoFinger",delegate(object arg) { onShowRedoFinger(); }, this);
		EventManager.subscribe("redo",delegate(object arg) { hideRedoFinger(); }, this);
		EventManager.subscribe("hideRedoFinger",delegate(object arg) { hideRedoFinger(); }, this);
		EventManager.subscribe("overrideToFreePrice",delegate(object arg) { onOverrideToFreePrice((bool)arg); }, this);

		redoFinger = transform.Find("RedoFinger");
		// The finger child is optional. Every finger method checks it, and its start position is
		// stored before it is hidden.
		if (redoFinger) {
			originalFingerPosition = redoFinger.localPosition;
			hideRedoFinger();
		}

		// Chapter failures are only listened for in tutorial mode, and not in levels whose name
		// ends in "Replay".
		if (config.tutorial && !Application.loadedLevelName.EndsWith("Replay")) {
			EventManager.subscribe("chapterFailure",delegate(object arg) { onChapterFailure((bool)arg); }, this);
		}
		
		// In pass-and-play or tutorial mode price is never loaded, so it stays 0 and the label
		// reads "FREE".
		if (!config.passAndPlay && !config.tutorial) {
			price = config.economySettings["redoInitialPrice"].AsInt;
		}
	}

	public virtual void Update ()
	{
		if (replayManager.isRecording && replayManager.stateForRedo != null) {
			show();
			
		} else {
			hide();
		}
	}

	public virtual void show ()
	{
		// The override writes 0 into price itself, not only the label, so the next payment is also
		// for 0.
		if (overrideToFreePrice) {
			price = 0;
		}
		
		if (price == 0) {
			priceLabel.text = "FREE";
		} else {
			priceLabel.text = price.ToString();
		}
		
		priceLabel.Commit();
		transform.position = initialPosition;
	}

	public virtual void hide ()
	{
		transform.position = initialPosition + new Vector3(-500,500,0);
	}

	public virtual void OnEnable ()
	{
		if (tween) tween.enabled = true;
		
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		uiItem.OnClickUIItem += new System.Action<tk2dUIItem>(onClick);
		uiItem.OnUpUIItem += new System.Action<tk2dUIItem>(onUp);
		uiItem.OnDownUIItem += new System.Action<tk2dUIItem>(onDown);
	}

	public virtual void OnDisable ()
	{
		if (tween) tween.enabled = false;
		
		uiItem.OnClickUIItem -= new System.Action<tk2dUIItem>(onClick);
		uiItem.OnUpUIItem -= new System.Action<tk2dUIItem>(onUp);
		uiItem.OnDownUIItem -= new System.Action<tk2dUIItem>(onDown);
	}

	public virtual void onClick (tk2dUIItem item)
	{
		// Outside the tutorial the redo coach is marked viewed on every click, before the payment
		// result is known.
		if (!config.tutorial) PlayerPrefs.SetString("viewedRedoCoach","true");
		
		// The callback runs only the success branch. OnDisable comes first so further taps can't
		// pay again until "redoScreenDone" re-enables input. EndTurnLogic takes precedence over
		// TutorialLogic when both exist. The price then grows by the increment, e.g. initial 10
		// and increment 5 charge 10, 15, 20.
		CurrencyManager.pay(price,"redo",delegate(object success) {
			if (Boo.Lang.Runtime.RuntimeServices.ToBool(success)) {
				OnDisable();
				replayManager.activateRedo();
			
				if (endTurnLogic) {
					endTurnLogic.abortTurnFinish();
				} else if (tutorialLogic) {
					tutorialLogic.abortTurnFinish();
				}
				
				animatedBorder.gameObject.SetActive(false);
				redoScreen.show();
				
				if (!config.passAndPlay && !config.tutorial) {
					price = price + config.economySettings["redoPriceIncrement"].AsInt;
				}
			}
		});
	}

	public virtual void onUp (tk2dUIItem item)
	{
		isTouching = false;
	}

	public virtual void onDown (tk2dUIItem item)
	{
		isTouching = true;
	}

	public virtual void onAnimate ()
	{
		animatedBorder.gameObject.SetActive(true);
		animatedBorder.PlayFromFrame(0);
	}

	public virtual void onChapterFailure (bool forceRedo)
	{
		// Only a failure flagged as a forced redo shows the finger.
		if (forceRedo) onShowRedoFinger();
	}

	public virtual void onShowRedoFinger ()
	{
		if (!redoFinger) return;
		redoFinger.renderer.enabled = true;
		animateRedoFinger();
	}

	public virtual void hideRedoFinger ()
	{
		if (redoFinger) redoFinger.renderer.enabled = false;
		
		if (fingerAnimation != null) fingerAnimation.Kill();
	}

	public virtual void animateRedoFinger ()
	{
		Vector3 animateTo = originalFingerPosition;
		// The finger moves 50 units right on local x and back, 0.5 s each way, looping until
		// hideRedoFinger kills the current tween.
		animateTo.x = animateTo.x + 50;
		
		fingerAnimation = Holoville.HOTween.HOTween.To(redoFinger,0.5f,new Holoville.HOTween.TweenParms().Prop("localPosition",animateTo).OnComplete(delegate() { 
			 fingerAnimation = Holoville.HOTween.HOTween.To(redoFinger,0.5f,new Holoville.HOTween.TweenParms().Prop("localPosition",originalFingerPosition).OnComplete(delegate() { animateRedoFinger(); }));
		}));
	}

	public virtual void onOverrideToFreePrice (bool restore)
	{
		// The argument is a restore flag: true turns the override off, false turns it on.
		if (restore) {
			overrideToFreePrice = false;
		} else {
			overrideToFreePrice = true;
		}
	}
}
