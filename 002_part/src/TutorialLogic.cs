/*
 * Runs a tutorial level's turn. Awake finds the config, the replay objects and the moonster tagged
 * CurrentPlayer, marks the config as tutorial, and creates a ReplayManager from the GameHistory
 * resource if the scene has none. Start restores scores and a saved position, may move the rival
 * into view, and fires the start events. A turn ends through the stashing event, or when
 * FixedUpdate sees no pulls left and the moonster still. When allowed, onTurnFinish then waits
 * three seconds, saves progress to PlayerPrefs and loads Comparison as a success or failure.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

[System.Serializable]
public class TutorialLogic : MonoBehaviour
{
	public int quantityToComplete;
	public int manyGemsThreshold = 30;
	public int strongMoveThreshold = 60000;
	public int weakMoveThreshold = 20000;
	public int closeTargetThreshold = 200;
	public AudioClip stashingSound, noStashingSound;
	public bool skipTutorialLevel, skipEntireTutorial;
	public bool isTurnOver;
	public bool allowNotStashing;
	public int gemsCollectedThreshold;
	public bool ensureRivalInLos;
	private Config config;
	private TutorialReplay tutorialReplay;
	private Moonster moonster;
	/// <summary>
	/// Set once the level resolves either way, after which FixedUpdate stops watching for the end
	/// of the turn.
	/// </summary>
	private bool levelResolved;
	private ReplayManager replayManager;
	private ReplayRecorder replayRecorder;
	private RedoBuyButton redoToggleButton;
	/// <summary>
	/// Keeps the endTurn coach from being spawned more than once per level.
	/// </summary>
	private bool showedEndTurnChapter;
	public virtual Moonster activeMoonster {get {return this.moonster;}}


	public virtual void Awake()
	{
		this.config = (Config) Object.FindObjectOfType(typeof(Config));
		this.replayManager = (ReplayManager) Object.FindObjectOfType(typeof(ReplayManager));
		this.tutorialReplay = (TutorialReplay) Object.FindObjectOfType(typeof(TutorialReplay));
		this.findActiveMoonster();

		this.config.tutorial = true;

		if (this.replayManager == null) {
			this.replayManager = (ReplayManager) ((GameObject) Object.Instantiate(Resources.Load("GameHistory"))).GetComponent(typeof(ReplayManager));
		}

		EventManager.subscribe("stashing", (System.Action<bool>)((argument) => this.onTurnFinish(argument)), this, new UnityScript.Lang.Array(new object[]{true}));
		EventManager.subscribe("coachDone", (() => this.checkIfQuantityComplete()), this);
	}

	// Use this for initialization
	public virtual void Start ()
	{
		this.isTurnOver = false;

		this.redoToggleButton = (RedoBuyButton) Object.FindObjectOfType(typeof(RedoBuyButton));
		int levelNumber = FlowManager.getCurrentTutorialLevel() + 1;

		if (this.replayManager.currentState) {
			// Entries 0 and 1 of moonsterScores go to the moonster and its opponent, carrying
			// scores over from the saved state.
			this.moonster.updateQuantity(this.replayManager.currentState.moonsterScores[0]);
			this.moonster.opponent.updateQuantity(this.replayManager.currentState.moonsterScores[1]);
		}
		// onLevelFail writes this key, so after a failed attempt the moonster restarts where it
		// stopped.
		if (PlayerPrefs.HasKey("tutorialPlayerPosition")) {
			JSONData playerNextPosition = new JSONData(PlayerPrefs.GetString("tutorialPlayerPosition"));
			this.moonster.transform.position = playerNextPosition.AsVector3;
		}
		if (this.ensureRivalInLos) {
			this.moveRivalWithinLos();
		}
		EventManager.trigger("tutorialStart");

		EventManager.trigger("currentPlayerSet");

		EventManager.subscribe("playFeedbackSound", (System.Action<bool>)((argument) => this.playFeedbackSound(argument)), this);
		EventManager.subscribe("sendFailureReplay", (() => {
			// The failed history item is sent through WebViewObject only when one exists and the
			// loaded scene's name does not contain Replay.
			if (this.replayManager.currentHistoryItem && !Application.loadedLevelName.Contains("Replay")) {
				WebViewObject.send("tutorialFailureHistoryItem", this.replayManager.currentHistoryItem.toJSON());
			}
		}), this);
		this.moonster.playMoonsterAnimation("normal");
	}

	public virtual void findActiveMoonster()
	{
		GameObject moonsterObject = GameObject.FindGameObjectWithTag("CurrentPlayer");
		if (moonsterObject) {
			this.moonster = (Moonster) moonsterObject.GetComponent(typeof(Moonster));
		}
	}

	

	// Update is called once per frame
	public virtual void FixedUpdate ()
	{
		if (!this.levelResolved) {
			if (!this.tutorialReplay || this.tutorialReplay.isRecording) {		// if in the replay phase, don't snoop around the moves - just wait for its replay to finish
				// The tagged moonster may not have existed at Awake, so it is looked up again
				// here.
				if (!this.moonster) {
					this.findActiveMoonster();
				}
				// No pulls left and no motion count as a non-stashing end; isTurnOver in
				// onTurnFinish keeps this from repeating every step.
				if (this.moonster.remainingPulls == 0 && !this.moonster.moving) {
					this.onTurnFinish(false);
				}
			}
		}
	}

	// set rival position within LOS of current player and beyond the close target distance
	public virtual void moveRivalWithinLos()
	{
		Transform bestLocation = null;
		float distanceToBestLocation = float.PositiveInfinity;

		Transform opponent = this.moonster.opponent.transform;
		Transform possibleLocations = opponent.parent.Find("possibleLocations");

		// choose best (nearest to moonster beyond the close target distance, with LOS)
		foreach (Transform location in possibleLocations) {
			float dist = Vector2.Distance(this.moonster.transform.position, location.position);
			if (dist < distanceToBestLocation && dist >= this.closeTargetThreshold && LosChecker.hasLos(this.moonster, location.gameObject)) {
				bestLocation = location;
				distanceToBestLocation = dist;
			}
		}
		opponent.position = bestLocation.position;
	}

	public virtual void onStashing()
	{
		this.levelResolved = true;
		EventManager.trigger("tutorialSuccess");
		EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
	}

	public virtual void onLevelFail()
	{
		this.levelResolved = true;
		PlayerPrefs.SetString("tutorialPlayerPosition", new JSONData(this.moonster.transform.position).ToString());

		EventManager.trigger("tutorialFailure");
		EventManager.trigger("sendFailureReplay");
		EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
	}

	public virtual void onTurnFinish(bool stashing)
	{
		// Acts once per turn whichever path calls it, and does nothing while a replay plays; only
		// abortTurnFinish clears the flag again.
		if (this.isTurnOver || this.replayManager.isPlaying) {
			return;
		}
		this.StartCoroutine(this.activeMoonster.onEndturn());
		
		this.isTurnOver = true;

		this.playFeedbackSound(stashing);
		this.getReplayRecorder().createStep(ReplayEventTypes.turnFeedback, stashing);
		if (!stashing) {
			EventManager.trigger("outOfMoves");
		}
		
		// A non-stashing finish proceeds only if allowNotStashing is set and quantity is at least
		// quantityToComplete; otherwise the level stays open for redo.
		if (stashing || (this.allowNotStashing && this.moonster.quantity >= this.quantityToComplete)) {
			this.StartCoroutine(this.onTurnFinishCoroutine(stashing));
		}
	}

	/// <summary>
	/// Hides the redo button, waits, then saves the gem count of player 0 and the next tutorial
	/// level index on both outcomes. The phase is preReplay when the moonster is player 0 and
	/// preTurn otherwise, and PlayerPrefs.Save runs before the level load is requested.
	/// </summary>
	public virtual IEnumerator onTurnFinishCoroutine(bool stashing)
	{
		if (this.redoToggleButton) {
			this.redoToggleButton.gameObject.SetActive(false);
		}
		yield return new WaitForSeconds(3);			// give the moonster animation time to finish

		PlayerPrefs.SetInt("tutorialPlayerGems", this.replayManager.getMoonsterByPlayerNumber(0).quantity);
		PlayerPrefs.SetInt("current_tutorial_level", FlowManager.getCurrentTutorialLevel() + 1);
		this.getReplayRecorder().createStep(ReplayEventTypes.turnOver);
		this.replayManager.saveCurrentState();
		if (this.moonster.playerNumber == 0) {
			PlayerPrefs.SetString("tutorialPhase", "preReplay");
		}
		else {
			PlayerPrefs.SetString("tutorialPhase", "preTurn");
		}
		PlayerPrefs.Save();
		if (stashing) {
			this.onStashing();
		}
		else {
			this.onLevelFail();
		}
	}

	public virtual void abortTurnFinish()
	{
		this.isTurnOver = false;
	}

	/// <summary>
	/// Looked up from the CurrentPlayer object on first use and cached afterwards.
	/// </summary>
	public virtual ReplayRecorder getReplayRecorder()
	{
		if (this.replayRecorder == null) {
			GameObject moonsterObject = GameObject.FindGameObjectWithTag("CurrentPlayer");
			this.replayRecorder = (ReplayRecorder) moonsterObject.GetComponent(typeof(ReplayRecorder));
		}
		return this.replayRecorder;
	}

	public virtual void playFeedbackSound(bool stashing)
	{
		if (stashing) {
			AudioSource.PlayClipAtPoint(this.stashingSound, Camera.mainCamera.transform.position);
		}
		else {
			AudioSource.PlayClipAtPoint(this.noStashingSound, Camera.mainCamera.transform.position);
		}
	}

	/// <summary>
	/// Runs when a coach finishes, and acts only when the tutorial level is 0, the jackpot chapter
	/// has succeeded, and no current coach is showing fail feedback. It then spawns the endTurn
	/// coach once when quantity reaches quantityToComplete, or the optional sundrop coach while
	/// quantity is below it.
	/// </summary>
	public virtual void checkIfQuantityComplete()
	{
		if ((FlowManager.getCurrentTutorialLevel() == 0 && TutorialChapterJackpots.wasChapterSuccessful())) {	// utilise the effect of the jackpot chapter
			if (!CoachManager.getCurrentCoach() || !CoachManager.getCurrentCoach().inFailFeedback) {
				if (!this.showedEndTurnChapter && (this.moonster.quantity >= this.quantityToComplete)) {
					CoachManager.spawnTutorialCoach("4.endTurn");
					this.showedEndTurnChapter = true;
				}
				else if (this.moonster.quantity < this.quantityToComplete) {
					CoachManager.spawnTutorialCoach("5.optionalSundrop");
				}
			}
		}
	}

}
