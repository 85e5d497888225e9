/*
 * Runs one player's creature in a turn-based physics game: it tracks its gem quantity, remaining
 * pulls and active powerups, reacts to collisions by stealing, bouncing and spawning hit effects,
 * and drives its animations and sounds. Awake caches sibling components and the start position.
 * Start reads the scene Config, sets the pull count, and then either destroys an unused player or
 * sets up the trail, the animator callback and EventManager subscriptions. From then on, events,
 * physics callbacks and FixedUpdate move it through turns, and updatePowerups rebuilds the shield,
 * indicators, mine flag and Ghost component from activePowerups. Many coroutines wait a frame or
 * some seconds, so their effects arrive after the call that starts them returns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Holoville.HOTween;

[System.Serializable]
public class Moonster : MonoBehaviour {
	// general
	public AudioClip[] bumpSounds;
	public AudioClip[] hitShieldSounds;
	public AudioClip[] pullSounds;
	public AudioClip[] excitedSounds;
	public AudioClip yawnSound;
	/// <summary>
	/// Volume passed to PlayClipAtPoint for the bump sounds in onHit; every other clip in this
	/// class plays at the default volume.
	/// </summary>
	public float vocalsVolume;
	
	// state
	public int quantity;
	/// <summary>
	/// Zero-based index. The opponent lookup uses 1 - playerNumber, so players 0 and 1 pair with
	/// each other, and Start destroys this creature when the index is at or above
	/// config.numberOfPlayers.
	/// </summary>
	public int playerNumber;
	public bool isCurrentPlayer;
	public bool isWinner;
	
	// powerups - main
	public AudioClip stealSound;
	public AudioClip stealLaughSound;
	/// <summary>
	/// Filled lazily by the opponent getter and then reused.
	/// </summary>
	private Moonster _opponent;
	public float jumpDuration;
	public float jumpGrowth;
	public bool inJump;
	public bool moving;
	public float boostIntensity;
	public string fbUserId;
	public PowerupTypes powerup;
	public List<PowerupTypes> activePowerups = new List<PowerupTypes> ();
	/// <summary>
	/// Tutorial scenes keep this serialized value. Every other scene overwrites it in Start with
	/// config.pullsPerTurn.
	/// </summary>
	public int _remainingPulls = 0;
	public int pullsMadeThisTurn = 0;
	public int crystalsStolen = 0;
	public TrailRenderer trail;
	public float trailDelay;
	public MoonsterAppearance appearance;
	private Vector3 _startingPosition;
	/// <summary>
	/// Number of hit effects from onHit that are still alive, capped at
	/// config.maxParticlesPerMoonster.
	/// </summary>
	public int activeParticles;
	public int gemSoundIndex;
	public float lastGemSoundPlayTime;
	public Shield shield;
	public int remainingBoosts = 0;
	public bool isSlow;
	/// <summary>
	/// Relies on the "CurrentPlayer" tag that setCurrentPlayer assigns, and returns null when no
	/// object carries it. The scene is searched on every call.
	/// </summary>
	public static Moonster getCurrentPlayer () {
		GameObject playerObject = GameObject.FindGameObjectWithTag ("CurrentPlayer");
		return (playerObject ? (Moonster) playerObject.GetComponent (typeof(Moonster)) : null);
	}

	public virtual int remainingPulls {
		get {
			return (_remainingPulls);
		}
		set {
			_remainingPulls = value;
		}
	}
	
	public virtual Vector3 startingPosition {
		get {
			return (_startingPosition);
		}
	}

	public virtual Moonster opponent {
		get {
			// For player 0 this asks for player 1, and for player 1 it asks for player 0.
			// replayManager is only assigned in Start, so Start must run before the first read.
			if (_opponent == null)
				_opponent = replayManager.getMoonsterByPlayerNumber (1 - playerNumber);
			return (_opponent);
		}
	}

	private PullBar _pullBar;
	public virtual PullBar pullBar {
		get {
			return (_pullBar);
		}
	}

	private bool _isShocked = false;
	public virtual bool isShocked {
		get {
			return (_isShocked);
		}
		set {
			_isShocked = value;
		}
	}

	public virtual bool inActionMode {
		get {
			// Forwards to the pull bar, so registerPullBar must have been called before
			// FixedUpdate or any other caller reads this.
			return (pullBar.inActionMode);
		}
	}

	/// <summary>
	/// Resting local z of the creature. show and onHideOverlay restore it, and onShowOverlay moves
	/// the creature one unit lower, to -2.
	/// </summary>
	private int _normalZIndex = -1;
	public virtual int normalZIndex {
		get {
			return (_normalZIndex);
		}
	}

	/// <summary>
	/// Linear scan of the list. activatePowerup adds without checking, so one powerup type may
	/// appear more than once.
	/// </summary>
	public virtual bool hasPowerup (PowerupTypes powerup) {
		for (int a = 0; a < activePowerups.Count; ++a)
			if (activePowerups [a] == powerup)
				return (true);
		return (false);
	}

	public DragToMove dragToMove;
	private tk2dSpriteAnimator anim;
	public float losAperture = 0.0f;
	public float maximumVelocity;
	public int multiplyDuration;
	public bool isSuperSundropActive;
	public bool isMultiplierActive;
	public bool collectedSomethingThisPull = false;
	public int bouncyBoost = 0;
	public bool isCocooned;
	public AudioClip powerupEnviornmentalEffect;
	public AudioClip[] slidingSound;

	public virtual void Awake() {
		// Components cached here are ready before Start and before any event handler runs. The
		// magnet renderer stays hidden until the overlay or a shock shows it.
		dragToMove = (DragToMove) GetComponent (typeof(DragToMove));
		anim = (tk2dSpriteAnimator) GetComponentInChildren (typeof(tk2dSpriteAnimator));
		magnet = (Magnet) GetComponentInChildren (typeof(Magnet));
		if (magnet.renderer) {
			magnet.renderer.enabled = false;
		}
		// goHome returns the creature to this local position.
		_startingPosition = transform.localPosition;
	}

	private Config config;
	private ReplayManager replayManager;
	private HudManager hudManager;
	public virtual void Start() {
		config = (Config) FindObjectOfType(typeof(Config));
		// Overrides are applied to this creature before the pull count and drag below are read
		// from the config.
		config.applyOverrides (this);
		replayManager = (ReplayManager) FindObjectOfType(typeof (ReplayManager));
		appearance = (MoonsterAppearance) GetComponent (typeof(MoonsterAppearance));
		// Tutorial scenes keep the serialized pull count, and tutorial scenes that are not replays
		// also get the tutorial drag. Every other scene starts the turn with config.pullsPerTurn.
		if (Application.loadedLevelName.Contains ("Tutorial")) {
			remainingPulls = _remainingPulls;
			updatePullbar ();
			if (!Application.loadedLevelName.Contains ("Replay"))
				rigidbody.drag = config.tutorialDrag;
		} else {
			remainingPulls = config.pullsPerTurn;
			updatePullbar ();
		}
		
		hudManager = (HudManager) FindObjectOfType(typeof(HudManager));
		// A player beyond the configured count is removed together with its parent object, and
		// none of the wiring below runs for it.
		if (playerNumber >= config.numberOfPlayers)
			Destroy (transform.parent.gameObject);
		else {
			trail = addTrail ();
			replayRecorder = (ReplayRecorder) GetComponent (typeof(ReplayRecorder));
			// Lets onAnimationComplete chain one clip into the next.
			anim.AnimationCompleted = onAnimationComplete;
			playMoonsterAnimation ("sleeping");
			mineDeployer = (MineDeployer) GetComponent (typeof(MineDeployer));
			booster = (Booster) GetComponent (typeof(Booster));
			EventManager.subscribe ("removePull", onPull, this);
			EventManager.subscribe ("redo", stop, this);
			EventManager.subscribe ("redo", show, this);
			// The event name includes the parent's name, so each creature only reacts to its own
			// stop event.
			EventManager.subscribe ("moonsterNotMoving" + transform.parent.name, onMoonsterStop, this);
			EventManager.subscribe ("coachDone", onCoachDone, this);
			// Subscribed with an argument array holding PowerupTypes.Thief, which matches
			// deactivatePowerup's single parameter.
			EventManager.subscribe ("actionModeDeactivated", deactivatePowerup, this, new UnityScript.Lang.Array (new object[] { PowerupTypes.Thief }));
			EventManager.subscribe ("showOverlay", onShowOverlay, this);
			EventManager.subscribe ("hideOverlay", onHideOverlay, this);
			EventManager.subscribe ("powerupSelectedDone", onHideOverlay, this);
			EventManager.subscribe ("collectiblePowerupActivated", onCollectiblePowerupActivated, this);
			EventManager.subscribe ("showingAnnotation", GetComponent<Rigidbody>().WakeUp, this);
			EventManager.subscribe ("turnStart", onTurnStart, this);
			EventManager.subscribe ("showCoachSign", showAnnotation, this);
			EventManager.subscribe ("hideCoachSign", hideAnnotation, this);
			// The appearance arrives through a callback. Only then is the tail coloured, the
			// creature hidden when the texture is "egg", and "apperanceLoaded" triggered.
			if (appearance)
				CustomizationLogic.getAppearanceByPlayerNumber (playerNumber, delegate (SimpleJSON.JSONNode appearance) {
					string textureName = appearance ["textureName"];
					this.appearance.load (appearance);
					colorTail ();
					if (textureName == "egg")
						hide ();
					EventManager.trigger ("apperanceLoaded");
				}, this);
			// Each player gets its own physics layer. jump and show restore this same layer.
			gameObject.layer = LayerManager.Player [playerNumber];
		}
	}

	/// <summary>
	/// The player whose turn starts drops its cocoon, and the other player is cocooned only if the
	/// ForceField content is unlocked at its level.
	/// </summary>
	public virtual void onTurnStart() {
		if (isCurrentPlayer)
			this.StartCoroutine_Auto (setCocooned (false));
		else
			activateCocoonIfUnlocked ();
	}

	private Annotation annotation;
	/// <summary>
	/// Only the ForceField sign shown while cocooned produces an annotation. Any other sign, or an
	/// uncocooned creature, returns before an annotation is fetched.
	/// </summary>
	public virtual void showAnnotation(CoachSignTypes signType) {
		AnnotationTypes annotationType = new AnnotationTypes();
		string message = null;
		
		if (signType == CoachSignTypes.ForceField && isCocooned) {
			annotationType = AnnotationTypes.ForceField;
			message = "FORCE FIELD";
			CoachManager.getCurrentCoach().setTarget(gameObject);
		} else {
			return;
		}
		annotation = AnnotationManager.getAnnotation (gameObject, gameObject.transform.parent, annotationType);
		annotation.show (message, appearance.primaryBodyColor, true);
	}
	
	public virtual void hideAnnotation() {
		if (annotation && annotation.isShowing) {
			annotation.hide ();
		}
	}

	/// <summary>
	/// Keeps the current z. The shield is moved as well, because enableShield parents it to this
	/// creature's parent rather than to the creature itself.
	/// </summary>
	public virtual void reposition(Vector3 globalPosition) {
		Vector3 position = transform.position;
		position.x = globalPosition.x;
		position.y = globalPosition.y;
		transform.position = position;
		if (shield) {
			Vector3 shieldPosition = shield.transform.position;
			shieldPosition.x = globalPosition.x;
			shieldPosition.y = globalPosition.y;
			shield.transform.position = shieldPosition;
		}
		replayRecorder.resetPreviousPosition ();
	}

	public virtual void colorTail() {
		// Predefined appearances keep the tail's own colour. Only custom ones are tinted with the
		// primary body colour.
		if (!appearance.predefined) {
			tk2dBaseSprite tail = (tk2dBaseSprite) transform.Find ("Tail").GetComponent (typeof(tk2dBaseSprite));
			tail.color = appearance.primaryBodyColor;
		}
	}
	
	private int collectiblePullsLeft;
	/// <summary>
	/// Ends the turn when the current player has no pulls left, is not moving, is not in action
	/// mode and is not shocked. onTurnFinish is called on every physics step while that holds, but
	/// onEndturn guards itself with isFallingAsleep, so the animation runs once.
	/// </summary>
	public virtual void FixedUpdate() {
		if (isCurrentPlayer && remainingPulls == 0 && !moving && !inActionMode && !_isShocked) {
			EndTurnLogic endTurn = (EndTurnLogic) FindObjectOfType (typeof(EndTurnLogic));
			if (endTurn != null) {
				endTurn.onTurnFinish (false);
				StartCoroutine (onEndturn ());
			}
		}
		// collectiblePullsLeft is counted down in onPull and reset only in
		// onCollectiblePowerupActivated. Once it reaches zero, an active Multiply expires when the
		// creature is at rest.
		if (config && config.pullLimitCollectibles && isMultiplierActive && collectiblePullsLeft == 0 && !moving) {
			onCollectiblePowerupExpired (PowerupTypes.Multiply);
		}
	}

	public virtual bool isInViewPort() {
		// Screen coordinates start at the lower-left corner, so this point is the lower-left of a
		// rectangle inset by 30 pixels and the next is its upper-right. The creature counts as
		// visible only inside that inset rectangle.
		Vector3 topLeft = Camera.main.ScreenToWorldPoint (new Vector2 (30f, 30f));
		Vector3 bottomRight = Camera.main.ScreenToWorldPoint (new Vector2 (Screen.width, Screen.height) - new Vector2(30, 30));
		if (
		transform.position.x >= topLeft.x &&
		transform.position.x <= bottomRight.x &&
		transform.position.y >= topLeft.y &&
		transform.position.y <= bottomRight.y)
			return (true);
		return (false);
	}

	/// <summary>
	/// The tag set here is what getCurrentPlayer searches for. Giving up the turn refills the
	/// pulls, so the player's next turn starts full.
	/// </summary>
	public virtual void setCurrentPlayer(bool value) {
		isCurrentPlayer = value;
		if (isCurrentPlayer) {
			tag = "CurrentPlayer";
			playMoonsterAnimation ("normal");
		} else {
			tag = "Untagged";
			playMoonsterAnimation ("sleeping");
			remainingPulls = config.pullsPerTurn;
		}
		StartCoroutine(activateTrail());
	}

	/// <summary>
	/// Turns the trail on after half a second, whether the turn was gained or lost.
	/// </summary>
	public virtual IEnumerator activateTrail() {
		yield return new WaitForSeconds(0.5f);
		trail.renderer.enabled = true;
	}

	/// <summary>
	/// Thief also removes the opponent's cocoon straight away, so the opponent can be stolen from
	/// during action mode.
	/// </summary>
	public virtual void activatePowerup(PowerupTypes powerup) {
		activePowerups.Add (powerup);
		if (powerup == PowerupTypes.Multiply)
			EventManager.trigger ("multiplyActivated");
		if (powerup == PowerupTypes.Booster) {
			remainingBoosts = config.boostsPerTurn;
			booster.activate ();
		}
		if (powerup == PowerupTypes.Thief) {
			showArenaCoach ("actionMode");
			pullBar.activateActionMode ();
			StartCoroutine (opponent.setCocooned (false));
		}
		updatePowerups ();
	}

	/// <summary>
	/// Removes a single instance when the type appears more than once. The cocoon check below runs
	/// even when nothing was removed.
	/// </summary>
	public virtual void deactivatePowerup(PowerupTypes powerup) {
		int index = activePowerups.IndexOf (powerup);
		if (index != -1) {
			activePowerups.RemoveAt (index);
			updatePowerups ();
		}
		// when actionMode deactivates on other player make self cocoon if they unlocked it
		if (powerup == PowerupTypes.Thief && !isCurrentPlayer)
			activateCocoonIfUnlocked ();
	}

	/// <summary>
	/// Brings the visuals in line with activePowerups and can be called repeatedly. The indicator
	/// coroutines return early when their indicator already exists, and enableShield returns when a
	/// shield is present.
	/// </summary>
	public virtual void updatePowerups() {
		if (hasPowerup (PowerupTypes.Shield))
			enableShield ();
		else if (shield)
			Destroy (shield.gameObject);
		if (hasPowerup (PowerupTypes.Mines))
			StartCoroutine (addMineIndicator ());
		else if (mineIndicator)
			Destroy (mineIndicator.gameObject);
		if (hasPowerup (PowerupTypes.Magnet))
			StartCoroutine (addMagnetIndicator ());
		else if (magnetIndicator)
			Destroy (magnetIndicator.gameObject);
		mineDeployer.isActive = hasPowerup (PowerupTypes.Mines);
		Ghost ghostScript = (Ghost) GetComponent (typeof(Ghost));
		if (hasPowerup (PowerupTypes.Ghost)) {
			if (!ghostScript)
				enableGhost ();
		} else if (ghostScript)
			Destroy (ghostScript);
	}

	public virtual void enableShield() {
		if (shield)
			return;

		// Lives under the creature's parent instead of under the creature, which is why reposition
		// moves it separately.
		shield = (Shield) ((GameObject) Instantiate (Resources.Load ("RevolvingShield") as GameObject)).GetComponent (typeof(Shield));
		shield.transform.parent = transform.parent;
		shield.transform.position = transform.position;
		shield.registerMoonster (this);
		// While a force field is showing, the new shield's collider starts disabled, matching what
		// setCocooned does.
		if (forceField && forceField.gameObject.activeSelf)
			shield.collider.enabled = false;
	}

	public virtual void enableGhost() {
		// Timer overrides under the "GhostTimer" key are applied before the Ghost component is
		// added.
		config.applyOverrides((ToggleTimer) GetComponent (typeof(ToggleTimer)), "GhostTimer");
		gameObject.AddComponent (typeof(Ghost));
	}

	public virtual void registerPullBar(PullBar pullBar) {
		_pullBar = pullBar;
	}

	public virtual void updatePullbar () {
		if (_pullBar)
			_pullBar.updateIndication ();
	}
	
	
	
	/// <summary>
	/// Other creatures are recognised only by the collider name "Moonster". A creature that is not
	/// the current player loses its shield and notifies its force field when it is hit.
	/// </summary>
	public virtual void OnCollisionEnter(Collision collision) {
		if (!isCurrentPlayer && shield && collision.collider.name == "Moonster")
			Destroy (shield.gameObject);
		if (!isCurrentPlayer && forceField && collision.collider.name == "Moonster")
			forceField.onHit();

		if (isCurrentPlayer && collision.collider.name == "Moonster") {
			Moonster victim = (collision.collider.GetComponent ("Moonster") as Moonster);
			// A victim with no gems, or one in its cocoon, loses nothing. A cocooned victim does
			// not even trigger the steal sound.
			if (victim.quantity > 0 && !victim.isCocooned) {
				if (replayRecorder)
					replayRecorder.createStep (
						ReplayEventTypes.theft, this, victim, victim.quantity
					);
				EventManager.trigger ("opponentHit");
				AudioSource.PlayClipAtPoint (stealSound, Camera.mainCamera.transform.position);
				AudioSource.PlayClipAtPoint (stealLaughSound, Camera.mainCamera.transform.position);
				EventManager.trigger ("shakeCamera");
				onTheft (victim, victim.quantity);
			} else if (!victim.isCocooned) AudioSource.PlayClipAtPoint (stealSound, Camera.mainCamera.transform.position);
			// Every victim of a hit may then cocoon, provided the content is unlocked at its
			// level.
			victim.activateCocoonIfUnlocked();
		}
		// Hitting another creature while not cocooned speeds this one up by boostIntensity along
		// its current direction.
		if (collision.collider.name == "Moonster" && !isCocooned) {
			rigidbody.velocity = rigidbody.velocity + (rigidbody.velocity.normalized * boostIntensity);
		}
		// Only mines owned by another player cause the bump animation and a camera shake.
		if (
		collision.collider.GetComponent (typeof(Mine)) && 
		((Mine) collision.collider.GetComponent (typeof(Mine))).ownerNumber != playerNumber) {
			playMoonsterAnimation ("bump");
			EventManager.trigger ("shakeCamera");
		} else if (collision.collider.GetComponent (typeof(Shield)))
			AudioSource.PlayClipAtPoint (hitShieldSounds [UnityEngine.Random.Range (0, hitShieldSounds.Length)], Camera.mainCamera.transform.position);
		else if (collision.collider.name != "ExtraPull" && collision.collider.name != "Gem") {
			playMoonsterAnimation ("laughing");
			if (hasPowerup(PowerupTypes.Bouncy))
				if (rigidbody.velocity.magnitude >= maximumVelocity) { } else rigidbody.velocity = rigidbody.velocity + (rigidbody.velocity.normalized * bouncyBoost);
		}
		// play hit light effect
		for (int a = 0; a < collision.contacts.Length; ++a)
			StartCoroutine(onHit (collision.contacts [a].point, collision.collider.name));

		// Not rotated while being dragged, so the drag keeps its orientation.
		if (!dragToMove.isDragging)
			StartCoroutine (rotateMoonsterOnCollision ());
	}

	/// <summary>
	/// Faces the direction of travel along the shorter arc. Atan2 gives an angle between -180 and
	/// 180, so with a current z of 350 and a target of -10, -10 + 180 &lt; 350 raises the target to
	/// 350. The coroutine then waits a frame before tweening.
	/// </summary>
	public virtual IEnumerator rotateMoonsterOnCollision () {
		Vector3 targetAngle = transform.eulerAngles;
		targetAngle.z = Mathf.Atan2 (rigidbody.velocity.y, rigidbody.velocity.x) * Mathf.Rad2Deg;
		if (targetAngle.z + 180 < transform.eulerAngles.z)
			targetAngle.z += 360;
		if (targetAngle.z - 180 > transform.eulerAngles.z)
			targetAngle.z -= 360;
		yield return null;
		HOTween.To (transform, 0.25f, new TweenParms().Prop ("eulerAngles", targetAngle).Ease (EaseType.EaseOutCubic));
	}

	/// <summary>
	/// Ends the action-mode timer first. The grin and mad animations wait in pendingAnimation until
	/// a bump clip finishes.
	/// </summary>
	public virtual void onTheft(Moonster victim, int quantity) {
		if (pullBar.actionModeTimer)
			pullBar.actionModeTimer.finish ();
		pendingAnimation = "grin";
		victim.pendingAnimation = "mad";
		// Truncated toward zero. For example, a victim holding 7 with a 30 percent setting gives
		// 2.1, so 2 gems move.
		int swappedQuantity = (int) (victim.quantity * config.powerup_thief_theft_percent / 100);
		crystalsStolen += swappedQuantity;
		updateQuantity (swappedQuantity);
		victim.updateQuantity (-swappedQuantity);
		EventManager.trigger ("onGemCollection", new UnityScript.Lang.Array (new object[] { swappedQuantity, false, true }));
	}

	/// <summary>
	/// Unlike setQuantity and resetQuantity, this also triggers "updateDoorState".
	/// </summary>
	public virtual void updateQuantity(int quantityToAdd) {
		quantity += quantityToAdd;
		EventManager.trigger ("moonsterScoreUpdate" + gameObject.transform.parent.name);
		EventManager.trigger ("updateDoorState");
	}

	public virtual void setQuantity(int quantity) {
		this.quantity = quantity;
		EventManager.trigger ("moonsterScoreUpdate" + gameObject.transform.parent.name);
	}

	public virtual void resetQuantity() {
		quantity = 0;
		EventManager.trigger ("moonsterScoreUpdate" + gameObject.transform.parent.name);
	}

	public virtual int getQuantity () {
		return (quantity);
	}

	public virtual void stashCrystals() {
		goHome ();
	}

	public virtual void goHome() {
		transform.localPosition = startingPosition;
	}

	/// <summary>
	/// Counts pulls only for the current player. Outside tutorials it clears the collected flag for
	/// the new pull, and with pull-limited collectibles it counts down what FixedUpdate checks.
	/// </summary>
	public virtual void onPull() {
		if (isCurrentPlayer) {
			pullsMadeThisTurn++;
			if (!config.tutorial)
				collectedSomethingThisPull = false;
			if (config.pullLimitCollectibles)
				collectiblePullsLeft--;
		}
	}

	public virtual void playMoonsterAnimation(string value) {
		string fullName = animPrefix + value;
		// Starts the clip only when it differs from the current default, so asking for the clip
		// already set does not restart it.
		if (anim.DefaultClipId != anim.GetClipIdByName (fullName)) {
			anim.DefaultClipId = anim.GetClipIdByName (fullName);
			anim.Play (fullName);
		}
	}
	
	string animPrefix = "moonster_";
	public virtual void onAnimationComplete (tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip) {
		string value = clip.name.Replace (animPrefix, string.Empty);
		// A finished bump plays the queued grin or mad clip. Other clips fall back to "normal",
		// except that a non-current player goes from "normal" to "sleeping". "fallingAsleep" ends
		// in "sleeping", and "sleeping" and "worried" stay as they are.
		if (value == "bump" && pendingAnimation != null) {
			playMoonsterAnimation (pendingAnimation);
			pendingAnimation = null;
		} else if (value != "sleeping" && value != "worried" && value != "fallingAsleep") {
			if (isCurrentPlayer)
				playMoonsterAnimation ("normal");
			else if (value != "normal")
				playMoonsterAnimation ("normal");
			else
				playMoonsterAnimation ("sleeping");
		} else if (value == "fallingAsleep") {
			playMoonsterAnimation ("sleeping");
		}
	}

	private string pendingAnimation;
	/// <summary>
	/// Scales up to jumpGrowth and back, taking half of jumpDuration each way. The creature sits on
	/// the Ghost layer throughout and gets its player layer back only if it holds no Ghost powerup.
	/// </summary>
	public virtual void jump() {
		inJump = true;
		gameObject.layer = LayerManager.Ghost;
		HOTween.To (transform, jumpDuration / 2, new TweenParms().Prop ("localScale", Vector3.one * jumpGrowth).Ease (EaseType.EaseOutQuad).OnComplete (delegate() {
			HOTween.To (transform, jumpDuration / 2, new TweenParms().Prop ("localScale", Vector3.one).Ease (EaseType.EaseInQuad).OnComplete (delegate() {
				inJump = false;
				if (!hasPowerup (PowerupTypes.Ghost))
					gameObject.layer = LayerManager.Player [playerNumber];
			}));
		}));
	}
	/// <summary>
	/// Also cancels a pending fall-asleep by restoring the last manual zoom and the normal
	/// animation.
	/// </summary>
	public virtual void stop() {
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		if (isFallingAsleep) {
			ZoomAndPan zoomAndPan = (ZoomAndPan) FindObjectOfType (typeof(ZoomAndPan));
			zoomAndPan.cameraComponent.ZoomFactor = zoomAndPan.lastManualZoomFactor;
			playMoonsterAnimation ("normal");
			isFallingAsleep = false;
		}
	}

	private ReplayRecorder replayRecorder;
	private Magnet magnet;
	private Vector3 storedVelocity;
	private Vector3 storedAngularVelocity;
	/// <summary>
	/// Waits for the physics step before saving the velocities. resume restores them, so pause must
	/// have run first, or both velocities become zero.
	/// </summary>
	public virtual IEnumerator pause() {
		yield return new WaitForFixedUpdate();
		storedVelocity = rigidbody.velocity;
		storedAngularVelocity = rigidbody.angularVelocity;
		stop ();
	}
	public virtual void resume() {
		rigidbody.velocity = storedVelocity;
		rigidbody.angularVelocity = storedAngularVelocity;
	}

	public virtual TrailRenderer addTrail () {
		string trailName = "Trail0";
		GameObject trailObject = Instantiate (Resources.Load (trailName)) as GameObject;
		trailObject.transform.parent = transform;
		trailObject.transform.position = transform.position;
		Vector3 trailPosition = trailObject.transform.position;
		// Puts the trail at world z 1.
		trailPosition.z = 1;
		trailObject.transform.position = trailPosition;
		return ((TrailRenderer) trailObject.GetComponent (typeof(TrailRenderer)));
	}

	private MineDeployer mineDeployer;
	private Booster booster;
	/// <summary>
	/// Brick explosions make no effect, and no new effect starts once the per-creature cap is
	/// reached. Mines, shields and bumpers create particles but no bump sound.
	/// </summary>
	public virtual IEnumerator onHit(Vector3 position, string colliderName) {
		if (colliderName == "ExplodingBrick")
			yield break;
		if (activeParticles >= config.maxParticlesPerMoonster)
			yield break;
		if (colliderName != "Mine(Clone)" && colliderName != "RevolvingShield(Clone)" && !colliderName.Contains ("Bumper"))
			AudioSource.PlayClipAtPoint (	bumpSounds [UnityEngine.Random.Range (0, bumpSounds.Length)],
			          						Camera.mainCamera.transform.position,
			          						vocalsVolume);
		activeParticles++;
		GameObject hitAreaObject = (GameObject) Instantiate (Resources.Load ("HitArea"));
		ParticleSystem particles =  (ParticleSystem) hitAreaObject.GetComponent (typeof(ParticleSystem));
		HitArea hitArea = (HitArea) hitAreaObject.GetComponent (typeof(HitArea));
		hitArea.primaryColorBright = appearance.primaryBodyColor;
		hitArea.primaryColorDark = appearance.secondaryBodyColor;
		hitArea.secondaryColorBright = appearance.primaryTextureColor;
		hitArea.secondaryColorDark = appearance.secondaryTextureColor;
		// Faster impacts throw particles faster and emit more of them.
		particles.startSpeed = rigidbody.velocity.magnitude;
		particles.emissionRate = rigidbody.velocity.magnitude;
		hitAreaObject.name = "HitArea";
		Vector3 hitPosition = hitAreaObject.transform.position;
		hitPosition.x = position.x;
		hitPosition.y = position.y;
		hitAreaObject.transform.position = hitPosition;
		// The counter is only lowered after twice the particle duration, which is what keeps the
		// cap meaningful.
		yield return new WaitForSeconds (particles.duration * 2);
		activeParticles--;
		Destroy (hitAreaObject);
	}

	public virtual void hide () {
		// Moves the whole hierarchy, plus the separately parented shield, to the Disabled layer.
		// show reverses this.
		LayerManager.recursiveSetLayer (transform, LayerManager.Disabled);
		if (shield)
			shield.gameObject.layer = LayerManager.Disabled;
		pullBar.gameObject.SetActive (false);
	}

	public virtual void show () {
		LayerManager.recursiveSetLayer (transform, LayerManager.Player [playerNumber]);
		if (magnet && magnet.renderer)
			magnet.renderer.enabled = false;
		if (shield)
			shield.gameObject.layer = LayerManager.Shield;
		if (forceField)
			forceField.gameObject.layer = LayerManager.Shield;
		pullBar.gameObject.SetActive (true);
		Vector3 localPosition = transform.localPosition;
		localPosition.z = normalZIndex;
		transform.localPosition = localPosition;
	}

	public virtual void onShowOverlay () {
		// Outside tutorials, the magnet sprite is shown tinted with the body colour at 0.4 alpha
		// and the creature moves to z -2. In tutorials the appearance is scaled by 2 instead.
		if (!config.tutorial) {
			Color color = appearance.primaryBodyColor;
			color.a = 0.4f;
			magnet.renderer.enabled = true;
			magnet.GetComponent<tk2dBaseSprite> ().color = color;
			Vector3 localPosition = transform.localPosition;
			localPosition.z = normalZIndex - 1;
			transform.localPosition = localPosition;
		} else appearance.scaleUp (2);
		pullBar.updateVisiblity ();
	}

	public virtual void onHideOverlay () {
		if (!config.tutorial) {
			magnet.renderer.enabled = false;
			Vector3 localPosition = transform.localPosition;
			localPosition.z = normalZIndex;
			transform.localPosition = localPosition;
			// After the overlay closes, a cocooned creature triggers the force field coach.
			if (isCocooned)
				showArenaCoach ("forceField");
		} else appearance.scaleDown (2);
		pullBar.updateVisiblity ();
	}

	public virtual void activateCocoonIfUnlocked () {
		// Unlocking depends on the player level reported by the replay manager, not on the local
		// player.
		int playerLevel = replayManager.getCurrentLevelByPlayerNumber (playerNumber);
		if (ContentManager.isContentItemUnlockedAtLevel ("powerup_ForceField", playerLevel))
			StartCoroutine (setCocooned (true));
	}

	private bool isFallingAsleep = false;

	/// <summary>
	/// isCocooned changes immediately. When cocooning, the velocity is cleared, the mass raised to
	/// 5 and the force field collider enabled only after 3 seconds.
	/// </summary>
	public virtual IEnumerator setCocooned(bool isCocoon) {
		Debug.Log ("Setting player" + playerNumber + ".isCocooned to " + isCocoon);
		isCocooned = isCocoon;
		if (isCocoon) {
			if (!forceField)
				createForceField ();
			else forceField.gameObject.SetActive (true);
			
			EventManager.trigger ("forceFieldUpdated", new UnityScript.Lang.Array (new object[] { true }));
			if (shield)
				shield.collider.enabled = false;
			yield return new WaitForSeconds (3f);
			
			stop ();
			rigidbody.mass = 5f;
			forceField.collider.enabled = true;
		} else {
			if (forceField) {
				rigidbody.mass = 1f;
				forceField.gameObject.SetActive (false);
				if (shield)
					shield.collider.enabled = true;
			}
			// Only the non-current player announces that its force field is gone.
			if (!isCurrentPlayer)
				EventManager.trigger ("forceFieldUpdated", new UnityScript.Lang.Array (new object[] { false }));
		}
	}

	private ForceField forceField;
	public virtual void createForceField () {
		forceField = (ForceField) ((GameObject) Instantiate (Resources.Load ("ForceField") as GameObject)).GetComponent (typeof(ForceField));
		forceField.transform.parent = transform;
		// Child of the creature at local z -1, so it moves with the creature.
		forceField.transform.localPosition = new Vector3 (0, 0, -1);
	}

	/// <summary>
	/// Ignored for anyone but the current player. It refills the pull budget that FixedUpdate uses
	/// to expire Multiply.
	/// </summary>
	public virtual void onCollectiblePowerupActivated(PowerupTypes powerupType) {
		if (!isCurrentPlayer)
			return;
		if (config.pullLimitCollectibles)
			collectiblePullsLeft = config.pullLimitCollectiblesCount;
		StartCoroutine (onCollectiblePowerupActivatedCoroutine (powerupType));
	}
	
	public virtual IEnumerator onCollectiblePowerupActivatedCoroutine(PowerupTypes powerupType) {
		float time = 0;
		// Any other powerup type keeps a time of 0, so with timed collectibles it expires after
		// the shortest wait.
		if (powerupType == PowerupTypes.SuperJackpot)
			time = config.superJackpotDuration;
		else if (powerupType == PowerupTypes.SuperSundrop) {
			isSuperSundropActive = true;
			time = config.superSundropDuration;
		} else if (powerupType == PowerupTypes.Multiply) {
			isMultiplierActive = true;
			if (config.actionModeCollectibles)
				isSuperSundropActive = true;
			time = config.multiplyDuration;
		}
		
		StartCoroutine (activateEnviornmentalEffect (powerupType));
		
		if (config.timedCollectibles) {
			yield return new WaitForSeconds (time);
			onCollectiblePowerupExpired (powerupType);
		}
		
		CoachManager.spawnCoachIfNotShownBefore ("PowerupChapters/onCollection/" + powerupType);
	}
	
	public virtual void onCollectiblePowerupExpired(PowerupTypes powerupType) {
		// A step is recorded unless a replay is playing its current history item.
		if (replayRecorder)
			if (!replayManager.isPlaying || !replayManager.currentHistoryItem.isPlaying)
				replayRecorder.createStep (
					ReplayEventTypes.powerupExpired, powerupType
				);
		if (magnet)
			magnet.renderer.enabled = false;
		EventManager.trigger ("collectiblePowerupTimerDone", new UnityScript.Lang.Array (new object[] { powerupType }));
		if (powerupType == PowerupTypes.SuperSundrop)
			isSuperSundropActive = false;
		else if (powerupType == PowerupTypes.Multiply) {
			isMultiplierActive = false;
			if (config.actionModeCollectibles)
				isSuperSundropActive = false;
		}
	}

	public virtual
	void onMoonsterStop() {
		// Shown at most once per device, because the key is stored in PlayerPrefs. It needs a
		// normal game outside pass-and-play and replays, a first pull, and a pull that collected
		// nothing.
		if (
			!config.tutorial && 
			!config.passAndPlay && 
			!PlayerPrefs.HasKey ("viewedRedoCoach") && 
			!collectedSomethingThisPull &&
			pullsMadeThisTurn < 2 &&
			!replayManager.isPlaying
		) {
			PlayerPrefs.SetString ("viewedRedoCoach", "true");
			showArenaCoach ("redoNoSundrop");
			EventManager.trigger ("overrideToFreePrice", new UnityScript.Lang.Array (new object[] { false }));
		}
	}
	
	public virtual
	void showArenaCoach(string eventName) {
		CoachManager.spawnCoachIfNotShownBefore ("ArenaChapters/" + eventName);
	}
	
	public virtual
	void onCoachDone() {
		// Outside tutorials and the overview, closing a coach hides the redo finger and lifts the
		// free-price override.
		if (!config.tutorial && !config.overviewActive) {
			EventManager.trigger ("hideRedoFinger");
			EventManager.trigger ("overrideToFreePrice", new UnityScript.Lang.Array (new object[] { true }));
		}
	}

	/// <summary>
	/// Reuses the magnet sprite as a "lazerHit" overlay for the given duration, then hides it and
	/// restores the normal colours and face.
	/// </summary>
	public virtual IEnumerator onShock(float duration) {
		tk2dBaseSprite magnetSprite = (tk2dBaseSprite) magnet.GetComponent(typeof(tk2dBaseSprite));
		magnetSprite.SetSprite ("lazerHit");
		magnetSprite.visibleSize = new Vector3 (0.5f, 0.5f, 1);
		magnetSprite.color = Color.white;
		appearance.onShock ();
		appearance.updateFace (MoonsterFaceStates.face_bump_front);
		float zIndex = .1f;
		Vector3 localPosition = magnet.transform.localPosition;
		localPosition.z = zIndex;
		magnet.transform.localPosition = localPosition;
		magnet.renderer.enabled = true;
		yield return new WaitForSeconds (duration);
		magnet.renderer.enabled = false;
		appearance.updateColors ();
		appearance.updateFace (MoonsterFaceStates.face_normal_front);
	}

	public virtual IEnumerator activateEnviornmentalEffect(PowerupTypes powerup) {
		GameObject glowObject = null;
		GameObject backgroundObject = null;
		GameObject jokeObject = null;
		Color32 color = CollectiblePowerup.getAssocietedColor(powerup);
		// A powerup whose colour is black gets no effect at all.
		if (color != Color.black) {
			glowObject = new GameObject("Glow");
			backgroundObject = new GameObject("PowerupBackground");
			jokeObject = new GameObject("JokeObject");
			glowObject.transform.parent = magnet.transform;
			backgroundObject.transform.parent = magnet.transform;
			jokeObject.transform.parent = backgroundObject.transform;

			// Waits one frame after parenting before positioning the new objects.
			yield return null;

			glowObject.transform.localPosition = magnet.transform.localPosition;
			Vector3 glowPosition = glowObject.transform.localPosition;
			glowPosition.z = 0.5f;
			glowObject.transform.localPosition = glowPosition;

			backgroundObject.transform.localPosition = magnet.transform.localPosition;
			Vector3 backgroundPosition = backgroundObject.transform.localPosition;
			backgroundPosition.z = 0.4f;
			backgroundObject.transform.localPosition = backgroundPosition;
			jokeObject.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);

			tk2dSprite glowSprite = (tk2dSprite) glowObject.AddComponent(typeof(tk2dSprite));
			tk2dSprite backgroundSprite = (tk2dSprite) backgroundObject.AddComponent(typeof(tk2dSprite));
			tk2dSprite jokeSprite = (tk2dSprite) jokeObject.AddComponent(typeof(tk2dSprite));
			glowSprite.SetSprite(appearance.body.Collection, "ghostBody");
			glowSprite.visibleSize = new Vector3(0.5f, 0.5f, 1);
			glowSprite.color = color;
			glowObject.renderer.enabled = true;
			backgroundSprite.SetSprite(appearance.tailSprite.Collection, "active_powerup_bg");
			backgroundSprite.visibleSize = new Vector3(0.0f, 0.0f, 1);
			backgroundSprite.renderer.enabled = true;
			jokeSprite.SetSprite(appearance.tailSprite.Collection, "button_big_glow");
			jokeSprite.visibleSize = new Vector3(0.0f, 0.0f, 1);
			
			if (powerupEnviornmentalEffect)
				AudioSource.PlayClipAtPoint(powerupEnviornmentalEffect, Camera.mainCamera.transform.position);

			// The glow grows to 5 over 0.5 s and then shrinks over 0.25 s before it is destroyed.
			// The background and its child grow after a 0.1 s delay, then shrink, and are
			// destroyed together.
			HOTween.To (glowSprite, 0.5f, new TweenParms().Prop ("visibleSize", new Vector3 (5f, 5f, 1f)).Ease (EaseType.EaseOutCubic).OnComplete (delegate() {
				HOTween.To (glowSprite, 0.25f, new TweenParms().Prop ("visibleSize", new Vector3 (0f, 0f, 1f)).Ease (EaseType.EaseInCubic).OnComplete (delegate() {
					Destroy (glowObject);
				}));
			}));

			HOTween.To (jokeSprite, 0.4f, new TweenParms().Prop ("visibleSize", new Vector3 (2.2f, 2.2f, 1f)).Ease (EaseType.EaseOutCubic).Delay (0.1f));

			HOTween.To (backgroundSprite, 0.4f, new TweenParms().Prop ("visibleSize", new Vector3 (1f, 1f, 1f)).Ease (EaseType.EaseOutCubic).Delay (0.1f).OnComplete (delegate() {
				HOTween.To (jokeSprite, 0.4f, new TweenParms().Prop ("visibleSize", new Vector3 (0f, 0f, 1f)).Ease (EaseType.EaseInCubic).Delay (0.1f));
				HOTween.To (backgroundSprite, 0.25f, new TweenParms().Prop ("visibleSize", new Vector3 (0f, 0f, 1f)).Ease (EaseType.EaseInCubic).OnComplete (delegate() {
					Destroy (backgroundObject);
					Destroy (jokeObject);
				}));
			}));
		}
	}

	private tk2dSprite mineIndicator = null;
	public virtual IEnumerator addMineIndicator () {
		// The field is set before the coroutine yields, so a second call in the same frame also
		// returns early.
		if (mineIndicator)
			yield break;
		mineIndicator = (tk2dSprite) new GameObject("MineIndicator").AddComponent (typeof(tk2dSprite));
		mineIndicator.transform.parent = transform;
		
		yield return null;
		
		mineIndicator.transform.localPosition = magnet.transform.localPosition;
		Vector3 indicatorPosition = mineIndicator.transform.localPosition;
		indicatorPosition.z = 0.1f;
		mineIndicator.transform.localPosition = indicatorPosition;
		
		mineIndicator.SetSprite (appearance.tailSprite.Collection, "mineIndication");
		mineIndicator.visibleSize = new Vector3(0.6f, 0.6f, 1);
	}

	private tk2dSprite magnetIndicator = null;
	public virtual IEnumerator addMagnetIndicator () {
		tk2dSpriteAnimation animationCollection = null;
		tk2dSpriteAnimator animator = null;
		int clipId;
		ExtraPull extraPull = null;
		Gem gem = null;
		if (magnetIndicator)
			yield break;
		magnetIndicator = (tk2dSprite) new GameObject("MagnetIndicator").AddComponent (typeof(tk2dSprite));
		magnetIndicator.transform.parent = transform;
		yield return null;
		
		magnetIndicator.transform.localPosition = magnet.transform.localPosition;
		Vector3 indicatorPosition = magnetIndicator.transform.localPosition;
		indicatorPosition.z = 0.1f;
		magnetIndicator.transform.localPosition = indicatorPosition;
		
		magnetIndicator.SetSprite (appearance.tailSprite.Collection, "magnetIndication1");
		magnetIndicator.visibleSize = new Vector3(0.6f, 0.6f, 1);

		// Borrows the animation library from an ExtraPull or a Gem in the scene. When neither
		// exists, the indicator keeps its static sprite.
		extraPull = (ExtraPull) FindObjectOfType (typeof(ExtraPull));
		gem = (Gem) FindObjectOfType (typeof(Gem));
		if (extraPull)
			animationCollection = ((tk2dSpriteAnimator) extraPull.transform.GetComponent (typeof(tk2dSpriteAnimator))).Library;
		else if (gem)
			animationCollection = ((tk2dSpriteAnimator) gem.transform.GetComponent (typeof(tk2dSpriteAnimator))).Library;
		else
			yield break;
		clipId = animationCollection.GetClipIdByName ("sundrop_Magnet");
		animator = (tk2dSpriteAnimator) magnetIndicator.gameObject.AddComponent (typeof(tk2dSpriteAnimator));
		animator.Library = animationCollection;
		animator.DefaultClipId = clipId;
		animator.Play ();
	}

	/// <summary>
	/// Runs once per turn end. A non-winner gets the zoom-out and, when ForceField is unlocked, a
	/// laughing force field for 0.5 s. After a further 0.4 s the creature falls asleep, and 0.75 s
	/// later a non-winner yawns.
	/// </summary>
	public virtual IEnumerator onEndturn () {
		ZoomAndPan zoomAndPan = null;
		if (!isFallingAsleep) {
			isFallingAsleep = true;
			if (!isWinner) {
				zoomAndPan = (ZoomAndPan) FindObjectOfType (typeof(ZoomAndPan));
				zoomAndPan.zoomTween (zoomAndPan.maxZoom);
			}
			if (ContentManager.isContentItemUnlocked ("powerup_ForceField") && !isWinner) {
				if (!forceField)
					createForceField ();
				else forceField.gameObject.SetActive (true);
				forceField.onEndTurn ();
				playMoonsterAnimation ("laughing");
				yield return new WaitForSeconds (0.5f);
			}
			yield return new WaitForSeconds (0.4f);
			playMoonsterAnimation ("fallingAsleep");
			yield return new WaitForSeconds (0.75f);
			if (!isWinner)
				AudioSource.PlayClipAtPoint (yawnSound, Camera.mainCamera.transform.position);
		}
	}
}
