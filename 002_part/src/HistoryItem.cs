/*
 * Records a sequence of game events as child objects and replays them. In recording mode, Start
 * saves the current game state as an "InitialState" child. load rebuilds that child, plus one
 * HistoryStep child per JSON step, and caches the steps in allHistorySteps. When a turn starts
 * with a replay pending, isPlaying is set, and FixedUpdate advances a distance counter. It plays
 * each undone step whose distanceTraveled has been reached, sending it to the owning player's
 * ReplayPlayer. toJSON walks the same children back into the initialState/steps form that load
 * reads.
 */
using System;
using UnityEngine;
using SimpleJSON;
using Object = UnityEngine.Object;

[System.Serializable]
public class HistoryItem : MonoBehaviour {
	public virtual void Awake() {
		replayManager = (ReplayManager)Object.FindObjectOfType(typeof(ReplayManager));
	}

	public virtual void Start() {
		EventManager.subscribe("turnStart", new ActionCallable(this.onTurnStart), this);
		distanceTraveled = 0;
		timeStamp = getTimeStamp();
		// Appends the parent's child count and the millisecond timestamp, so the object needs a
		// parent when Start runs.
		gameObject.name = gameObject.name + "_" + transform.parent.transform.childCount + "_" + timeStamp;
		Debug.Log("this.mode = " + mode);
		// Only recording mode snapshots the live game here; in other modes state comes from load.
		if (mode == HistoryItemMode.recording) createCurrentState();
	}

	/// <summary>
	/// Every child (the initial state and the steps) is destroyed, so nothing of an earlier load
	/// survives a reset.
	/// </summary>
	public virtual void reset() {
		foreach (Transform child in gameObject.transform)
		{
			Object.Destroy(child.gameObject);
		}
		state = null;
		distanceTraveled = 0;
		lastDistanceTraveled = 0;
		done = false;
		isPlaying = false;
	}

	public virtual void FixedUpdate() {
		bool someStepsAreWaiting = false;
		if (isPlaying && !done)
		{
			// An unchanged distance means no step moved it last frame, so the counter creeps
			// forward by distanceToAdd. After 30 such idle frames it jumps straight to the nearest
			// pending step. For example, with the counter stuck at 3 and pending steps at 5 and
			// 12, it becomes 5. With nothing pending, it becomes positive infinity.
			if (distanceTraveled == lastDistanceTraveled)
			{
				distanceTraveled += replayManager.distanceToAdd;
				framesNotMoving += 1;
				if (framesNotMoving == 30)
				{
					framesNotMoving = 0;
					float nextStep = float.PositiveInfinity;
					foreach (Component componentHistoryStep in allHistorySteps)
					{
						// The truthiness test skips entries whose objects have been destroyed.
						if (componentHistoryStep && (!((HistoryStep)componentHistoryStep).done && ((HistoryStep)componentHistoryStep).distanceTraveled < nextStep))
						{
							nextStep = ((HistoryStep)componentHistoryStep).distanceTraveled;
						}
					}
					distanceTraveled = nextStep;
				}
			}
			// This is recorded before steps are played, so a step that lowers distanceTraveled
			// below it stops the next frame from counting as idle.
			lastDistanceTraveled = distanceTraveled;
			foreach (Component componentHistoryStep in allHistorySteps)
			{
				if (componentHistoryStep && !((HistoryStep)componentHistoryStep).done)
				{
					if (((HistoryStep)componentHistoryStep).distanceTraveled <= distanceTraveled)
					{
						// Steps are visited in child order, and each played step pulls the counter
						// down to its own distance. With the counter at 10 and steps at 8 then 9,
						// step 8 plays, the counter drops to 8, and step 9 waits for a later
						// frame.
						distanceTraveled = ((HistoryStep)componentHistoryStep).distanceTraveled;
						playHistoryStep(((HistoryStep)componentHistoryStep));
					}
					else
					{
						// This flag means at least one step is still waiting.
						// When none is waiting, the replay ends.
						someStepsAreWaiting = true;
					}
				}
			}
			if (!someStepsAreWaiting)
			{
				done = true;
				Debug.Log("replay of " + gameObject.name + " is done");
				// The replay index becomes the number of HistoryItem objects in the scene minus
				// one.
				replayManager.replayIndex = (((HistoryItem[])(Object.FindObjectsOfType(typeof(HistoryItem)))).Length - 1);
				isPlaying = false;
			}
		}
	}

	public virtual void createCurrentState() {
		state = State.createState();
		state.transform.parent = transform;
		// toJSON tells the snapshot apart from the steps only by this name.
		state.gameObject.name = "InitialState";
		state.save();
	}

	public virtual void play() {
		// Requires state to be set, either by Start in recording mode or by load. Playback itself
		// only begins when onTurnStart sets isPlaying.
		state.apply();
		distanceTraveled = 0;
	}

	public virtual void onTurnStart() {
		if (replayManager.isReplayPending()) isPlaying = true;
	}

	public virtual HistoryStep createStepObject() {
		GameObject prefabInstance = (GameObject)Object.Instantiate((((UnityEngine.Object)(Resources.Load("HistoryStep") as GameObject))));
		// Parenting makes the step visible to toJSON and to the GetComponentsInChildren call in
		// load.
		prefabInstance.gameObject.transform.parent = transform;
		return ((HistoryStep)(prefabInstance.GetComponent(typeof(HistoryStep))));
	}

	public virtual void playHistoryStep(HistoryStep historyStep) {
		Moonster moonsterOwner = replayManager.getMoonsterByPlayerNumber(historyStep.playerNumber);
		ReplayPlayer stepReplayPlayer = (ReplayPlayer)moonsterOwner.GetComponent(typeof(ReplayPlayer));
		string eventName = historyStep.eventName;
		// Steps are matched by comparing their stored name against enum names. An unmatched name
		// plays nothing but is still marked done, so it cannot stall the replay.
		if (eventName == ReplayEventTypes.dragTail.ToString()) stepReplayPlayer.onReplayPull(historyStep.angle, historyStep.velocity, historyStep.originalPosition);
		else if (eventName == ReplayEventTypes.collision.ToString()) stepReplayPlayer.onReplayCollision(historyStep.angle, historyStep.velocity, historyStep.originalPosition);
		else if (eventName == ReplayEventTypes.teleport.ToString()) stepReplayPlayer.onReplayTeleport(historyStep.teleportIdOrigin, historyStep.teleportIdDestination);
		else if (eventName == ReplayEventTypes.theft.ToString()) stepReplayPlayer.onReplayTheft(historyStep.stealerId, historyStep.victimId, historyStep.quantity);
		else if (eventName == ReplayEventTypes.dropMine.ToString()) stepReplayPlayer.onReplayDropMine(historyStep.numberOfMinesInPayload);
		else if (eventName == ReplayEventTypes.boost.ToString()) stepReplayPlayer.onReplayBoost(historyStep.force);
		else if (eventName == ReplayEventTypes.powerupCollected.ToString()) stepReplayPlayer.onReplayPowerupCollected(historyStep.selectedGems);
		else if (eventName == ReplayEventTypes.powerupExpired.ToString()) stepReplayPlayer.onReplayPowerupExpired(historyStep.powerupType);
		else if (eventName == ReplayEventTypes.redo.ToString()) stepReplayPlayer.onReplayRedo(historyStep.appliedState);
		else if (eventName == ReplayEventTypes.turnFeedback.ToString()) stepReplayPlayer.onReplayTurnOver(historyStep.stashing);
		else if (eventName == ReplayEventTypes.turnOver.ToString()) replayManager.finishReplay(false);
		historyStep.done = true;
	}

	public virtual long getTimeStamp() {
		// Milliseconds since the Unix epoch, measured in UTC.
		DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		TimeSpan timeSpan = DateTime.UtcNow.Subtract(epochStart);
		return (long)timeSpan.TotalMilliseconds;
	}

	public virtual JSONClass toJSON() {
		JSONClass json = new JSONClass();
		json["steps"] = new JSONArray();
		foreach (Transform child in gameObject.transform)
		{
			if (child.gameObject.name == "InitialState")
			{
				json["initialState"] = ((State)(child.GetComponent(typeof(State)))).toJSON();
			}
			else
			{
				// Every child not named "InitialState" is expected to carry a HistoryStep.
				json["steps"].Add(((HistoryStep)(child.GetComponent(typeof(HistoryStep)))).toJSON());
			}
		}
		return json;
	}

	public virtual string stringify() {
		return this.toJSON().ToString();
	}

	public virtual void load(SimpleJSON.JSONNode json) {
		HistoryStep step = null;
		reset();
		state = State.createState();
		state.transform.parent = transform;
		state.gameObject.name = "InitialState";
		state.load(json["initialState"].AsObject);
		foreach (SimpleJSON.JSONNode stepJson in json["steps"].Children)
		{
			step = createStepObject();
			step.load(stepJson.AsObject);
		}
		// This is the only place allHistorySteps is filled, so load must run before FixedUpdate
		// plays anything.
		allHistorySteps = GetComponentsInChildren(typeof(HistoryStep));
	}

	public long timeStamp;
	public float distanceTraveled;
	public HistoryItemMode mode;
	public bool done;
	public Component[] allHistorySteps;
	public State state;
	public bool isPlaying;
	private ReplayManager replayManager;
	private float lastDistanceTraveled;
	private int framesNotMoving;
}
