/*
 * Drives an on-screen tutorial coach that shows a sequence of child MoonsterCoachSaying components
 * in a speech bubble anchored to a camera corner. Start collects the sayings, parents the coach to
 * a camera anchor, waits delayBeforeShow, then calls goTo. updateAndShow renders each saying.
 * Update advances through nextSaying, either on a timer or on a completed mouse click. Sayings are
 * found by their parsed index. Fail-feedback sayings carry index -1 and are reached only through
 * goTo. The coach reports progress through EventManager events, and it may hold a TimeManager wait
 * and the Config.modalPopupActive flag while visible.
 */
using System.Collections;
using UnityEngine;

public class MoonsterCoach : MonoBehaviour {
	public float delayBeforeShow;
	public float delayBetweenSayings;
	public bool freezeTime;
	public SayingTypes startFrom;
	public Vector2 backgroundSize;
	public Vector3 fontScale;
	public bool isHidden;
	public GameObject targetObject;
	
	private Config config;
	
	private bool isTouchedDown;
	
	private bool timerStarted;
	private float timerStartTime;
	
	private int currentIndex;
	private int lastStoredIndex;
	
	private tk2dCameraAnchor coachAnchor;
	
	private MoonsterCoachSaying _currentSaying;
	
	private Component[] sayings;
	
	private MoonsterAppearance appearance;
	
	private tk2dBaseSprite bubbleBackground;
	private FitToText bubbletFitToText;
	private tk2dTextMesh bubbleText;
	
	private tk2dBaseSprite background;
	private tk2dBaseSprite lightBox;
	/// <summary>
	/// Light box size applied in showLightBox and reset to zero in hideLightBox.
	/// </summary>
	private Vector2 lightBoxSize = new Vector2(4096, 4096);
	
	private tk2dBaseSprite continueButton;
	private tk2dBaseSprite continueButtonIcon;
	
	public MoonsterCoachSaying currentSaying { get { return _currentSaying; } }
	/// <summary>
	/// While true, nextSaying refuses to advance, so the coach stays on the fail-feedback saying
	/// until goTo or onDone changes it.
	/// </summary>
	public bool inFailFeedback { get { return _currentSaying && _currentSaying.type == SayingTypes.FailFeedback; } }
	
	/// <summary>
	/// If no Config exists yet this returns early and leaves every cached reference unset.
	/// </summary>
	void Awake() {
		GameObject tmpLightBox = GameObject.Find("LightBox");
		
		config = (Config)FindObjectOfType(typeof(Config));
		if (!config) {
			Debug.Log("Coach instantiated before Config, ignoring");
			return;
		}
		
		config.modalPopupActive = true;
		
		appearance = (MoonsterAppearance)GetComponentInChildren(typeof(MoonsterAppearance));
		appearance.collider.enabled = false;
		
		bubbleBackground = (tk2dBaseSprite)transform.Find("BubbleBackground").GetComponent(typeof(tk2dBaseSprite));
		bubbletFitToText = (FitToText)bubbleBackground.GetComponent(typeof(FitToText));
		bubbleText = (tk2dTextMesh)bubbleBackground.GetComponentInChildren(typeof(tk2dTextMesh));
		
		background = (tk2dBaseSprite)transform.Find("Background").GetComponent(typeof(tk2dBaseSprite));
		
		bubbleText.scale = fontScale;
		
		if (tmpLightBox) {
			lightBox = (tk2dBaseSprite)tmpLightBox.GetComponent(typeof(tk2dBaseSprite));
			lightBox.renderer.enabled = false;
		}
	}
	
	/// <summary>
	/// Runs as a coroutine. It starts hidden, caches the sayings, subscribes onDone to
	/// chapterSuccess, attaches to the anchor, then shows the startFrom saying after
	/// delayBeforeShow seconds.
	/// </summary>
	IEnumerator Start () {
		hide();
		appearance.updateColors();
		appearance.updateTexture();
		
		lastStoredIndex = 1;
		sayings = transform.GetComponentsInChildren(typeof(MoonsterCoachSaying));
		
		EventManager.subscribe("chapterSuccess", new CallableAction(onDone), this);
		
		create();
		yield return new WaitForSeconds(delayBeforeShow);
		goTo(startFrom);
	}
	
	void Update() {
		// While hidden, neither the timer nor clicks are processed, so a press made while hidden
		// is never recorded.
		if (isHidden) {return;}
		float time = Time.time;
		// Auto-advances delayBetweenSayings seconds after updateAndShow started the timer.
		// nextSaying clears timerStarted, so this fires once per saying.
		if (timerStarted && time >= timerStartTime + delayBetweenSayings) {nextSaying();}
		
		if (Input.GetMouseButtonDown(0)) {
			isTouchedDown = true;
			if (continueButtonIcon) {
				continueButtonIcon.SetSprite("vDown");
				continueButton.visibleSize = new Vector3(0.4f, 0.4f, 1);
				continueButtonIcon.visibleSize = new Vector3(0.4f, 0.4f, 1);
			}
		} else if (Input.GetMouseButtonUp(0)) {
			// Advances only when the button-down was also seen while visible, so a release alone
			// does nothing.
			if (isTouchedDown) {nextSaying();}
			isTouchedDown = false;
			if (continueButtonIcon) {
				continueButtonIcon.SetSprite("vUp");
				continueButton.visibleSize = new Vector3(0.5f, 0.5f, 1);
				continueButtonIcon.visibleSize = new Vector3(0.5f, 0.5f, 1);
			}
		}
	}
	
	/// <summary>
	/// Reuses an existing CoachAnchor object or creates one, then sets layers before reparenting
	/// the coach to the anchor at z -5.
	/// </summary>
	public void create() {
		GameObject anchorObject = GameObject.Find("CoachAnchor");
		
		if (anchorObject == null) {
			anchorObject = createAnchor();
		}
		
		coachAnchor = (tk2dCameraAnchor)anchorObject.GetComponent(typeof(tk2dCameraAnchor));
		updateLayers();
		
		transform.parent = coachAnchor.transform;
		transform.localPosition = new Vector3(0, 0, -5);
	}
	
	/// <summary>
	/// Attaches the new anchor to the hudCamera object's camera when one exists, otherwise to
	/// Camera.main.
	/// </summary>
	public GameObject createAnchor() {
		
		Camera camera = null;
		GameObject newObject = null;
		
		GameObject hud = GameObject.Find("hudCamera");
		if (hud != null) {
			camera = (Camera)hud.GetComponent(typeof(Camera));
		}
		else {
			camera = Camera.main;
		}
		
		newObject = new GameObject("CoachAnchor");
		
		coachAnchor = (tk2dCameraAnchor)newObject.AddComponent(typeof(tk2dCameraAnchor));
		coachAnchor.AnchorCamera = camera;
		coachAnchor.transform.parent = camera.transform;
		
		return newObject;
	}
	
	public void updateLayers() {
		int layer;
		
		Component[] childrens = GetComponentsInChildren(typeof(Renderer));
		
		// Every child renderer gets layer 8 when the anchor hangs under hudCamera, and layer 0
		// otherwise.
		if (coachAnchor.transform.parent.name == "hudCamera") {
			layer = 8;
		} else {
			layer = 0;
		}
		
		foreach (Component component in childrens) {
			component.gameObject.layer = layer;
		}
	}
	
	public tk2dBaseSprite.Anchor positionToAnchor(CoachPositions position) {
		if (position == CoachPositions.LowerLeft) {return tk2dBaseSprite.Anchor.LowerLeft;}
		else {return tk2dBaseSprite.Anchor.UpperRight;}
	}
	
	/// <summary>
	/// Moves the TutorialTarget marker: it is destroyed on a different previous target, then reused
	/// or added on the new one.
	/// </summary>
	public void setTarget(GameObject newTargetObject) {
		if (targetObject && targetObject != newTargetObject) {
			Destroy(targetObject.GetComponent(typeof(TutorialTarget)));
		}
		targetObject = newTargetObject;
		TutorialTarget tutorialTarget = (TutorialTarget)targetObject.GetComponent(typeof(TutorialTarget));
		if (!tutorialTarget) tutorialTarget = (TutorialTarget)newTargetObject.AddComponent(typeof(TutorialTarget));
		StartCoroutine(setTargetCoroutine(tutorialTarget));
	}
	
	public IEnumerator setTargetCoroutine(TutorialTarget tutorialTarget) {
		// Waits one frame so a freshly added TutorialTarget has run its Start before it is
		// activated. The null check covers it being destroyed meanwhile.
		yield return null;
		if (tutorialTarget) {
			tutorialTarget.setActive();
			tutorialTarget.onCoachSaying(currentSaying);
		}
	}

	public void nextSaying() {
		timerStarted = false;
		if (inFailFeedback) {return;} // Cant go to next when in fail feedback
		
		currentIndex++;
		
		// Index lookup never returns fail-feedback sayings (index -1). Running past the last
		// numbered saying therefore yields null.
		_currentSaying = getSayingByIndex(currentIndex);
		
		if (_currentSaying) {
			updateAndShow();
		}
		else if (getFailFeedback()) {
			hide();
			EventManager.trigger("coachSequenceDone");
		}
		else {
			onDone();
		}
	}
	
	/// <summary>
	/// Order matters: extras and position are applied first, because layout and show read the
	/// coachPosition that updatePosition may overwrite.
	/// </summary>
	public void updateAndShow() {
		activateSayingsExtras();
		updatePosition();
		appearance.updateFace(_currentSaying.face);
		updateBubble();
		layout();
		show();
		
		timerStarted = true;
		timerStartTime = Time.time;
		
		EventManager.trigger("coachSaying", new UnityScript.Lang.Array(new object[] {_currentSaying}));
	}
	
	public void updatePosition() {
		// Places the coach opposite the target. A target at or below the player's height, e.g.
		// target y 2 and player y 5, gives UpperRight, otherwise LowerLeft. Fail feedback keeps
		// its configured position.
		if (targetObject && _currentSaying.type != SayingTypes.FailFeedback) {
			Vector3 playerPos = Moonster.getCurrentPlayer().transform.position;
			if (targetObject.transform.position.y <= playerPos.y) {
				_currentSaying.coachPosition = CoachPositions.UpperRight;
			} else {
				_currentSaying.coachPosition = CoachPositions.LowerLeft;
			}
		}
		coachAnchor.AnchorPoint = positionToAnchor(_currentSaying.coachPosition);
		// Sprite name is built from the position, e.g. "LowerLeft_bubbleBackground".
		bubbleBackground.SetSprite(_currentSaying.coachPosition.ToString() + "_bubbleBackground");
	}
	
	public void updateBubble() {
		GameObject player = GameObject.FindGameObjectWithTag("CurrentPlayer");
		ReplayManager replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		string sayingText = _currentSaying.saying;
		int playerScore;
		int opponentScore;
		int[] scores;
		
		// Scores come from the live player and its opponent, or from the replay state. In that
		// state the opponent is the other slot, e.g. logged-in player 0 reads scores[0] and rival
		// scores[1]. Otherwise both scores are 0.
		if (player) {
			Moonster currentPlayer = (Moonster)player.GetComponent(typeof(Moonster));
			// The <remainingPulls> placeholder is filled only when a live player exists.
			sayingText = sayingText.Replace("<remainingPulls>", currentPlayer.remainingPulls.ToString());
			playerScore = currentPlayer.quantity;
			opponentScore = currentPlayer.opponent.quantity;
		} else if (replayManager && replayManager.currentState) {
			scores = ((ReplayManager)FindObjectOfType(typeof(ReplayManager))).currentState.moonsterScores;
			playerScore = scores[config.loggedInPlayerNumber];
			opponentScore = scores[1 - config.loggedInPlayerNumber];
		} else {
			playerScore = 0;
			opponentScore = 0;
		}
		
		sayingText = sayingText.Replace("<playerScore>", playerScore.ToString());
		sayingText = sayingText.Replace("<rivalScore>", opponentScore.ToString());
				
		bubbletFitToText.updateAndFit(sayingText);
		
		// Width and height are applied one axis at a time, each time re-reading visibleSize.
		Vector3 size = background.visibleSize;
		size.x = backgroundSize.x;
		background.visibleSize = size;
		size = background.visibleSize;
		size.y = backgroundSize.y;
		background.visibleSize = size;
	}
	
	public void hide() {
		isHidden = true;
		
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		foreach (Component component in renderers) {
			component.gameObject.renderer.enabled = false;
		}

		// The modal flag stays set while the overview is active.
		if (!config.overviewActive) config.modalPopupActive = false;
		hideLightBox();
		// Releases any time freeze that show requested through freezeTime.
		TimeManager.setWaitingFor("coach", false);
	}
	
	public void show() {
		if (freezeTime) {
			TimeManager.setWaitingFor("coach", true);
		}
		
		// Instruction sayings clear modalPopupActive. Every other type sets it.
		if (_currentSaying.type == SayingTypes.Instruction) {
			config.modalPopupActive = false;
		} else {
			config.modalPopupActive = true;
		}
		
		// Only Normal sayings keep a continue button. Other types destroy any existing one so
		// Update stops animating it.
		if (_currentSaying.type == SayingTypes.Normal) {
			addContinueButton();
		} else if (continueButton) {
			Destroy(continueButton.gameObject);
			continueButton = null;
			continueButtonIcon = null;
		}
		
		isHidden = false;
		
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		foreach (Component component in renderers) {
			component.gameObject.renderer.enabled = true;
		}
		if (_currentSaying.soundFile) {
			AudioSource.PlayClipAtPoint(_currentSaying.soundFile, Camera.mainCamera.transform.position);
		}
	}
	
	/// <summary>
	/// Final teardown, also reached through the chapterSuccess subscription. It hides, clears the
	/// sign, reports coachDone and destroys the coach.
	/// </summary>
	public void onDone() {
		hide();
		
		EventManager.trigger("hideCoachSign");
		EventManager.trigger("coachDone");
		
		Destroy(gameObject);
	}
	
	public void layout() {
		CoachPositions position = _currentSaying.coachPosition;
		Vector3 current;
		// Fixed local offsets per corner. UpperRight mirrors the background by a 180 degree z
		// rotation and shifts bubble and face to the opposite side.
		if (position == CoachPositions.UpperRight) { // Upper Right
			current = appearance.transform.localPosition;
			appearance.transform.localPosition = new Vector3(-125, -125, current.z);
			current = background.transform.localPosition;
			background.transform.localPosition = new Vector3(130, current.y, current.z);
			current = background.transform.localEulerAngles;
			background.transform.localEulerAngles = new Vector3(current.x, current.y, 180);
			current = bubbleBackground.transform.localPosition;
			bubbleBackground.transform.localPosition = new Vector3(-615, -225, current.z);
			current = bubbleText.transform.localPosition;
			bubbleText.transform.localPosition = new Vector3(25, current.y, current.z);
		} else if (position == CoachPositions.LowerLeft) { // Lower Left
			current = appearance.transform.localPosition;
			appearance.transform.localPosition = new Vector3(125, 125, current.z);
			current = background.transform.localPosition;
			background.transform.localPosition = new Vector3(0, current.y, current.z);
			current = background.transform.localEulerAngles;
			background.transform.localEulerAngles = new Vector3(current.x, current.y, 0);
			current = bubbleBackground.transform.localPosition;
			bubbleBackground.transform.localPosition = new Vector3(205, 24, current.z);
			current = bubbleText.transform.localPosition;
			bubbleText.transform.localPosition = new Vector3(70, current.y, current.z);
		}
	}
	
	/// <summary>
	/// Returns the index of the first Instruction saying in component order. If none exists it logs
	/// an error and falls back to 0.
	/// </summary>
	public int getInstructionsIndex() {
		foreach (MoonsterCoachSaying saying in sayings) {
			if (saying.type == SayingTypes.Instruction) {return saying.index;}
		}
		Debug.LogError("Trying to show coach instructions, but cant find any instruction");
		return 0;
	}
	
	public MoonsterCoachSaying getFailFeedback() {
		foreach (MoonsterCoachSaying saying in sayings) {
			if (saying.type == SayingTypes.FailFeedback) {return saying;}
		}
		return null;
	}
	
	public MoonsterCoachSaying getSayingByIndex(int index) {
		foreach (MoonsterCoachSaying saying in sayings) {
			// A saying with index -1 never matches, so fail feedback cannot be reached through
			// index lookup.
			if (saying.index == index && !(saying.index == -1 && index == -1)) return saying;
		}
		return null;
	}
	
	/// <summary>
	/// Instruction starts at the first instruction's index, FailFeedback at index -1, and anything
	/// else at index 1. The touch state is reset so a press held from before does not advance.
	/// </summary>
	public void goTo(SayingTypes startPoint) {
		if (startPoint == SayingTypes.Instruction) {
			currentIndex = getInstructionsIndex();
			_currentSaying = getSayingByIndex(currentIndex);
		}
		else if (startPoint == SayingTypes.FailFeedback) {
			currentIndex = -1;
			_currentSaying = getFailFeedback();
		}
		else {
			currentIndex = 1;
			_currentSaying = getSayingByIndex(currentIndex); 
		}
		
		isTouchedDown = false;
		updateAndShow();
	}
	
	/// <summary>
	/// Each flag on the current saying turns its overlay, sign or light box on or off through
	/// EventManager. The drag animation and redo finger are only ever started here.
	/// </summary>
	public void activateSayingsExtras() {
		if (_currentSaying.showOverview) {
			EventManager.trigger("showOverlay");
		}
		else {
			EventManager.trigger("hideOverlay");
		}
		
		if (_currentSaying.showSign == CoachSignTypes.None) {
			EventManager.trigger("hideCoachSign");
		}
		else {
			EventManager.trigger("showCoachSign", new UnityScript.Lang.Array(new object[] {_currentSaying.showSign}));
			if (_currentSaying.showSign == CoachSignTypes.Collectible) {
				// Collectible signs also annotate the powerup nearest the current player.
				CollectiblePowerup collectible = CollectiblePowerup.getClosestPowerup(Moonster.getCurrentPlayer().transform.position);
				collectible.showAnnotation();
			}
		}
		
		if (_currentSaying.showDragAnimation) {
			showDragAnimation();
		}
		if (_currentSaying.showRedoFinger) {
			EventManager.trigger("showRedoFinger");
		}
		
		if (_currentSaying.showLightBox) {
			showLightBox();
		} else {
			hideLightBox();
		}
	}

	public void showDragAnimation() {
		GameObject player = GameObject.FindGameObjectWithTag("CurrentPlayer");
		// Spawns the DragTailAnimation resource as a child of the object tagged CurrentPlayer.
		DragTailAnimation anim = (DragTailAnimation)((GameObject)Instantiate(Resources.Load("DragTailAnimation") as GameObject)).GetComponent(typeof(DragTailAnimation));
		anim.transform.parent = player.transform;
		anim.onInstantiate();
	}
	
	public void showLightBox() {
		EventManager.trigger("showLightBox");
		// The background's active state doubles as the light box flag. Showing swaps the
		// background out for the enlarged light box, and hideLightBox swaps it back, so repeated
		// calls do nothing.
		if (background.gameObject.activeSelf) {
			if (lightBox) {
				lightBox.visibleSize = lightBoxSize;
				lightBox.renderer.enabled = true;
			}
			background.gameObject.SetActive(false);
		}
	}
	
	public void hideLightBox() {
		EventManager.trigger("hideLightBox");
		if (background && !background.gameObject.activeSelf) {
			if (lightBox) {
				lightBox.visibleSize = new Vector2(0, 0);
				lightBox.renderer.enabled = false;
			}
			background.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Creates the button once under the bubble. Its x offset is 350 for UpperRight and 380
	/// otherwise.
	/// </summary>
	public void addContinueButton() {
		if (!continueButton) {
			continueButton = (tk2dBaseSprite)((GameObject)Instantiate(Resources.Load("CoachContinueButton") as GameObject)).GetComponent(typeof(tk2dBaseSprite));
			continueButton.transform.parent = bubbleBackground.transform;
			continueButtonIcon = (tk2dBaseSprite)continueButton.transform.Find("Icon").GetComponent(typeof(tk2dBaseSprite));
		}
		
		if (currentSaying.coachPosition == CoachPositions.UpperRight) {
			continueButton.transform.localPosition = new Vector3(350, 30, -0.1f);
		} else {
			continueButton.transform.localPosition = new Vector3(380, 30, -0.1f);
		}
	}

	/// <summary>
	/// Adapts a parameterless Action to the ICallable that EventManager.subscribe takes. Any call
	/// arguments are ignored.
	/// </summary>
	private class CallableAction : Boo.Lang.ICallable {
		private readonly System.Action action;
		
		public CallableAction(System.Action action) {
			this.action = action;
		}
		
		public object Call(object[] args) {
			action();
			return null;
		}
	}

}
