/*
 * Keeps one persistent manager that carries an online or pass-and-play session across scene loads
 * and records or replays turns. Incoming EventManager messages drive it. onSessionState parses the
 * session JSON, builds a playing HistoryItem and a State, then opens the comparison screen, starts
 * a replay, or requests the Comparison level. OnLevelWasLoaded collects board objects, applies the
 * pending State, destroys it, and starts a recording HistoryItem. currentState, currentHistoryItem
 * and the stateForRedo chain are shared by most methods. Lookups by player number branch on the
 * pass-and-play and tutorial flags in Config before reading the participant JSON.
 */
using UnityEngine;
using System.Collections;
using System;
using SimpleJSON;

[System.Serializable]
public class ReplayManager : MonoBehaviour 
{	
	/// <summary>
	/// Awake sets this, so it points at whichever manager woke last.
	/// </summary>
	public static ReplayManager instance;

	/// <summary>
	/// Not filled on level load; checkMoonstersInitialized refills it when it is null, empty, or
	/// its first entry has been destroyed.
	/// </summary>
	public Moonster[] allMoonsters;
	/// <summary>
	/// These five arrays are refreshed on each load of a scene that has a TurnLogic or
	/// TutorialLogic; other scenes leave the old references in place.
	/// </summary>
	public Teleport[] allTeleports;
	public Gem[] allGems;
	public ExtraPull[] allExtraPulls;
	public MineDepot[] allMineDepots;
	public CollectiblePowerup[] allCollectiblePowerups;

	/// <summary>
	/// Comes from the last sessionState message; lookups either scan it for a matching playerNumber
	/// or index it directly by player number.
	/// </summary>
	public JSONArray participantsListJson;
	public string sessionType;
	/// <summary>
	/// onSessionState sets this to -1 unless a saved AI end state or the server's final state
	/// supplies a level; loadSelectedLevel passes it to LevelManager.
	/// </summary>
	public int levelNumber = 2;
	public int gameCounter;

	public HistoryItem currentHistoryItem;

	public float distanceToAdd = 0.5f;
	public bool isPlaying = false;
	public bool isRecording = false;
	/// <summary>
	/// Set by createHistoryItem to the count of HistoryItem objects found right after the new one
	/// is made.
	/// </summary>
	public int replayIndex = 0;
	public bool pendingReplay = false;
	/// <summary>
	/// Polled in FixedUpdate, so setting it to true restarts the tutorial once, on the next physics
	/// step.
	/// </summary>
	public bool clearTutorialProgress = false;

	public int sessionCount = 0;
	public string suggestedSessionToPlayParticipantId = null;
	public string suggestedSessionToNudgeParticipantId = null;
	public string suggestedRandomInviteeId = null;
	public string suggestedFriendInviteeId = null;
	public string suggestedViralInviteeId = null;
	public bool isSuggestedSessionToPlayNew = false;

	/// <summary>
	/// A snapshot waiting for the next level load; applyCurrentState destroys it and sets this to
	/// null, so it is non-null only between being built and being applied.
	/// </summary>
	public State currentState;
	/// <summary>
	/// Head of a chain linked through previousState; createRedoState pushes onto it and
	/// activateRedo pops from it.
	/// </summary>
	public State stateForRedo;
	public TurnLogic turnLogic;
	public bool inSession = false;
	/// <summary>
	/// Two entries indexed by player number 0 or 1, allocated in Start.
	/// </summary>
	public int[] passAndPlayMatchScores;
	public Config config;
	private FacebookConnector fbConnector;

	private HistoryItem[] allHistoryItems;
	private ReplayHud replayHud;
	private TutorialLogic tutorialLogic;
 
	public string currentSessionId;

	/// <summary>
	/// Scans every enum value and compares its name exactly, so "redo" gives ReplayEventTypes.redo;
	/// an unknown name logs an error and returns none.
	/// </summary>
	public ReplayEventTypes getReplayEventTypeByString(string name)
	{
		foreach(ReplayEventTypes replayEventType in Enum.GetValues(typeof(ReplayEventTypes))) 
		{
			if(replayEventType.ToString() == name)
			{ 
				return replayEventType;
			}
		}

		Debug.LogError("Can't find any replayEventType with the name "+name);

		return ReplayEventTypes.none;
	}

	/// <summary>
	/// Prefers the state stored in the current history item, falls back to the pending
	/// currentState, and returns 0 if neither exists.
	/// </summary>
	public int currentPlayerNumber
	{
		get
		{
			if(currentHistoryItem && currentHistoryItem.state)
			{
				return currentHistoryItem.state.currentPlayerNumber;
			}

			if(currentState)
			{
				return currentState.currentPlayerNumber;
			}

			return 0;
		}
	}

	/// <summary>
	/// Unity treats a destroyed object as false, so a first entry lost in a scene change forces a
	/// new scene-wide search.
	/// </summary>
	public void checkMoonstersInitialized()
	{
		if(allMoonsters == null || allMoonsters.Length == 0 || !allMoonsters[0])
		{
			allMoonsters = (Moonster[])GameObject.FindObjectsOfType(typeof(Moonster));
		}
	}

	public void Awake()
	{
		instance = this;
		config = (Config) GameObject.FindObjectOfType(typeof(Config));
		fbConnector = (FacebookConnector) GameObject.FindObjectOfType(typeof(FacebookConnector));
	}

	public void Start()
	{
		// Keeps the manager, and the State and HistoryItem objects parented under it, alive across
		// scene loads.
		DontDestroyOnLoad(this.gameObject);

		sessionType = "uninitialized";
		passAndPlayMatchScores = new int[2];
		
		EventManager.subscribe("existingSessionSelectRequested",onExistingSessionSelectRequested,this);
		EventManager.subscribe("sessionState",onSessionState,this);
		EventManager.subscribe("suggestionData",onSuggestionData,this);

		EventManager.subscribe("onTutorialStart",onManualTutorialStart,this);
		// Only the head of the redo chain is destroyed here; stateForRedo is cleared so
		// activateRedo finds nothing to undo.
		EventManager.subscribe("chapterSuccess",delegate() 
		{
			if(stateForRedo)
			{
				Destroy(stateForRedo.gameObject);
				stateForRedo = null;
			}
		},this);
		EventManager.subscribe("sessionDeselection",onSessionDeselection,this);
	}

	/// <summary>
	/// Unity calls this after each scene load; as a coroutine it can wait a frame before touching
	/// TurnLogic.
	/// </summary>
	public IEnumerator OnLevelWasLoaded()
	{
		turnLogic = (TurnLogic) GameObject.FindObjectOfType(typeof(TurnLogic));
		tutorialLogic = (TutorialLogic) GameObject.FindObjectOfType(typeof(TutorialLogic));

		if(turnLogic || tutorialLogic)
		{
			allTeleports = (Teleport[])GameObject.FindObjectsOfType(typeof(Teleport));
			allGems = (Gem[])GameObject.FindObjectsOfType(typeof(Gem));
			allExtraPulls = (ExtraPull[])GameObject.FindObjectsOfType(typeof(ExtraPull));
			allMineDepots = (MineDepot[])GameObject.FindObjectsOfType(typeof(MineDepot));
			allCollectiblePowerups = (CollectiblePowerup[])GameObject.FindObjectsOfType(typeof(CollectiblePowerup));

			// jsonId follows the order FindObjectsOfType returns, so the ids are positions in that
			// array.
			for(int i=0;i<allTeleports.Length;i++)
			{
				allTeleports[i].jsonId = i;
			}

			// After one frame TurnLogic is looked up again before the state is applied and the
			// turn begins.
			yield return null;

			turnLogic = (TurnLogic) GameObject.FindObjectOfType(typeof(TurnLogic));
			// applyCurrentState consumes the snapshot, so loading another scene without a new
			// session does not apply it again.
			if(currentState != null) this.applyCurrentState();
			if(turnLogic)
			turnLogic.onStartOfTurn();

			// startRecording destroys whatever currentHistoryItem holds and replaces it with a new
			// item in recording mode.
			this.startRecording();
		}
	}

	public void FixedUpdate()
	{
		if(clearTutorialProgress)
		{
			clearTutorialProgress = false;

			onManualTutorialStart();
		}
	}

	public void onExistingSessionSelectRequested()
	{
		AnalyticsWrapper.startTimer("existingSessionSelectRequested");
	}
	
	public void onSessionState(JSONNode messageObject)
	{
		Debug.Log("onSessionState");
		inSession = true;
		// Drops the previous history item and state first, so nothing from an earlier session
		// remains.
		clearRecording();
		
		JSONNode data = messageObject["data"];

		int localPlayerNumber = 0;

		currentSessionId = data["sessionId"];
		participantsListJson = data["participants"].AsArray;
		foreach(JSONNode participant in participantsListJson)
		{
			fbConnector.getUserDataById(participant["userId"]); // get and store profile data for later use
			
			Debug.Log("Player " + participant["playerNumber"].AsInt + " has " + participant["matchScore"].AsInt + " wins");
			Debug.Log("User " + participant["userId"] + " isFriend = " + fbConnector.isFriend(participant["userId"]));

			// determine player number for local user
			if(participant["isCurrentPlayer"].AsBool)
			{
				localPlayerNumber = participant["playerNumber"].AsInt;
			}

						// For the logged-in player, only a hasMoved value of "previousVisit" sets
						// the flag; any other value, including none, clears it.
						if(participant["playerNumber"].AsInt == config.loggedInPlayerNumber)
			{
				string hasMoved = participant["hasMoved"];

				if(hasMoved == "previousVisit")
					AnalyticsWrapper.playedInPreviousVisit = true;
				else 
					AnalyticsWrapper.playedInPreviousVisit = false;
			}
		}
		
		// The item is put in playing mode so playNextHistoryItem can find it later by mode.
		if(data["historyItem"] != null)
		{
			createHistoryItem();
			currentHistoryItem.mode = HistoryItemMode.playing;
			currentHistoryItem.load(data["historyItem"]);
		}
	
		// A fresh State is always built here; then one of three branches fills it: saved AI end
		// state, server final state, or a reset board.
		createCurrentState();

		levelNumber = -1; // mimics old 'level select' based design
		sessionType = data["sessionType"].Value;
		gameCounter = data["gameCounter"].AsInt;

		// A locally saved AI end state, keyed by session id, takes priority over the server's
		// final state and also supplies gameCounter and levelNumber.
		if(PlayerPrefs.HasKey("aiEndStateInSession_" + currentSessionId))
		{ 
			if(!currentState) createCurrentState(); 
			JSONNode aiEndState = JSON.Parse(PlayerPrefs.GetString("aiEndStateInSession_"+currentSessionId)); 
			currentState.load(aiEndState.AsObject); 
			gameCounter = aiEndState["gameCounter"].AsInt; 
			levelNumber = aiEndState["levelNumber"].AsInt; 
		} 
		else if(data["finalState"] != null) 
		{ 
			currentState.load(data["finalState"].AsObject); 
			// If the final state has no levelNumber, the value stays -1.
			if(data["finalState"]["levelNumber"] != null) levelNumber = data["finalState"]["levelNumber"].AsInt;
		} 
		else 
		{ 
			// New game: the first player is the participant flagged isCurrentPlayer, or 0 if none
			// is flagged.
			currentState.resetBoard();
			currentState.currentPlayerNumber = localPlayerNumber; 
		}

		// Both flags are reset on every session, so pass-and-play settings from an earlier session
		// do not carry over.
		config.passAndPlay = false;
		config.enableReplay = true;

		// Pass-and-play turns replay off.
		if(data["passAndPlay"].AsBool)
		{
			config.enableReplay = false;
			config.passAndPlay = true;
		}

		ComparisonScreen comparisonScreen = (ComparisonScreen) GameObject.FindObjectOfType(typeof(ComparisonScreen));
		if(comparisonScreen != null)
		{
			comparisonScreen.init ();
		}
		else if(Application.loadedLevelName.Replace("Level","") == levelNumber.ToString() && isReplayPending() && currentHistoryItem.allHistorySteps.Length > 0)
		{	
			playReplay();
		}
		else
		{
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
		}

		StartCoroutine(hideWebView());
	}
	
	public void onSuggestionData(JSONNode messageObject)
	{
		sessionCount = messageObject["data"]["sessionCount"].AsInt;
		suggestedSessionToPlayParticipantId = messageObject["data"]["sessionToPlayParticipantId"];
		suggestedSessionToNudgeParticipantId = messageObject["data"]["sessionToNudgeParticipantId"];
		suggestedRandomInviteeId = messageObject["data"]["suggestedRandomInviteeId"];
		suggestedFriendInviteeId = messageObject["data"]["suggestedFriendInviteeId"];
		suggestedViralInviteeId = messageObject["data"]["suggestedViralInviteeId"];
		isSuggestedSessionToPlayNew = messageObject["data"]["isNewSession"].AsBool;
	}
	
	/// <summary>
	/// Waits one frame, then hides the web view and sends "sessionSelectionDone" to it.
	/// </summary>
	public IEnumerator hideWebView() 
	{
		yield return null;
		
		WebViewObject.setViewVisibility(false);
		WebViewObject.send("sessionSelectionDone");
	}
	
	public void loadSelectedLevel()
	{
		((LevelManager)GameObject.FindObjectOfType(typeof(LevelManager))).loadLevel(this.levelNumber);
	}
	
	/// <summary>
	/// A replay is pending only outside pass-and-play, with an unfinished item whose recorded
	/// current player is not the logged-in player.
	/// </summary>
	public bool isReplayPending()
	{
		if(config.passAndPlay) 
		{
			return false;
		}

		if(currentHistoryItem == null)
		{
			return false;
		}

		if(currentHistoryItem.done || currentHistoryItem.state.currentPlayerNumber == config.loggedInPlayerNumber)
		{
			return false;
		}

		return true;
	}

	public void startRecording()
	{
		Debug.Log("startRecording");

		// Clearing first means each call leaves one recording item that this method created.
		this.clearHistory();
		isRecording = true;
		this.createHistoryItem();
		currentHistoryItem.mode = HistoryItemMode.recording;
	}

	public void playReplay()
	{
		// Stops a second replay from starting while one is running.
		if(isPlaying) return;
		
		UserProfileBar userProfileBar = (UserProfileBar) GameObject.FindObjectOfType(typeof(UserProfileBar));
		if(userProfileBar) Destroy(userProfileBar.gameObject.transform.parent.gameObject);
		
		Debug.Log("start replay");
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		currentHistoryItem = null;
		allHistoryItems = (HistoryItem[])GameObject.FindObjectsOfType(typeof(HistoryItem));
		this.showReplayHud();
		this.playNextHistoryItem();

		// The tutorial skips hiding the level loader; elsewhere turnLogic must already have been
		// found by OnLevelWasLoaded.
		if(!config.tutorial) StartCoroutine(this.turnLogic.hideLevelLoader());
	}

	/// <summary>
	/// Plays the first HistoryItem found in playing mode: the recording one just cleared is still
	/// found until the frame ends. With none, this throws.
	/// </summary>
	public void playNextHistoryItem()
	{		
		currentHistoryItem = System.Array.Find(allHistoryItems, item => item.mode == HistoryItemMode.playing);
		isPlaying = true;
		currentHistoryItem.play();
	}

	public string getFbUserIdByPlayerNumber(int playerNumber)
	{
		// Pass-and-play names players "Player1" and "Player2" for numbers 0 and 1; the tutorial
		// uses two fixed ids.
		if(config.passAndPlay)
		{
			return "Player" + (playerNumber+1);
		}

		if(config.tutorial)
		{
			return playerNumber == 0 ? "loggedInPlayer" : "rival";
		}

		foreach(JSONNode participant in participantsListJson)
		{
		    
			if(participant["playerNumber"].AsInt == playerNumber)
			{
				return participant["userId"];
			}
		}

		Debug.LogError("fbUserId requested for player number "+playerNumber+", but no such user was recieved from JS");
		return null;
	}

	/// <summary>
	/// Pass-and-play reads the local scores and the tutorial fixes player 0 at one win; otherwise
	/// the participant's matchScore is returned, or -1 with an error if none matches.
	/// </summary>
	public int getMatchScoreByPlayerNumber(int playerNumber)
	{
		if(config.passAndPlay)
		{
			return passAndPlayMatchScores[playerNumber];
		}
		
		if(config.tutorial)
		{
			return playerNumber == 0 ? 1 : 0;
		}

		foreach(JSONNode participant in participantsListJson)
		{
		    
			if(participant["playerNumber"].AsInt == playerNumber)
			{
				return participant["matchScore"].AsInt;
			}
		}
		
		Debug.LogError(
			"match score requested for player number "+playerNumber+
			", but no such attribute was recieved from JS"
			);
		return -1;
	}
	
	public UserData getUserDataByPlayerNumber(int playerNumber)
	{
		string fbUserId = getFbUserIdByPlayerNumber(playerNumber);
		return fbConnector.getUserDataById(fbUserId);
	}

	/// <summary>
	/// Returns the first moonster whose playerNumber matches, or null.
	/// </summary>
	public Moonster getMoonsterByPlayerNumber(int playerNumber)
	{
		checkMoonstersInitialized();

		foreach(Moonster moonster in allMoonsters)
		{
			if(moonster.playerNumber == playerNumber) return moonster;
		}
		return null;
	}

	/// <summary>
	/// The tutorial always gives 0. The logged-in player and every pass-and-play player get the
	/// local XP level. Others are read from the participant at index playerNumber. With a local
	/// level of 5, an AI opponent gets 5 or 6.
	/// </summary>
	public int getCurrentLevelByPlayerNumber(int playerNumber)
	{

		if(config.tutorial) return 0;

		if(playerNumber == config.loggedInPlayerNumber || config.passAndPlay)
		{
			return XpManager.getCurrentLevel();
		}
		JSONClass participant = participantsListJson[playerNumber].AsObject;
		if(participant["isAiPlayer"].AsBool)
		{ 
			// opponent like level of logged in player to give similar experience
			return participant["user"]["nickname"].Value == "Alex" ? // Alex is the main AI bot
				XpManager.getCurrentLevel() :
				XpManager.getCurrentLevel() + 1;
		}
		return participant["currentLevel"].AsInt;
	}

	public bool isOpponentAi()
	{
		if(config.passAndPlay) return false;
		// Maps 0 to 1 and 1 to 0, so the code assumes exactly two players.
		int opponentNumber = 1 - config.loggedInPlayerNumber;
		JSONClass opponent = participantsListJson[opponentNumber].AsObject;
		return opponent["isAiPlayer"].AsBool;
	}

	public int getOpponentLevel()
	{
		int opponentNumber = 1 - config.loggedInPlayerNumber;
		return getCurrentLevelByPlayerNumber(opponentNumber);
	}

	public void createCurrentState()
	{
		currentState = State.createState();
		currentState.gameObject.name = "CurrentState";
		// Parenting under the persistent manager keeps the snapshot alive until the next scene is
		// loaded.
		currentState.transform.parent = transform;
	}

	/// <summary>
	/// Pushes a snapshot of the live scene onto the chain: after two calls, the head B links back
	/// to the earlier A.
	/// </summary>
	public void createRedoState()
	{
		State previousRedoState = stateForRedo;
		stateForRedo = State.createState();
		stateForRedo.gameObject.name = "StateForRedo";
		stateForRedo.save();
		stateForRedo.previousState = previousRedoState;
	}

	public void saveCurrentState()
	{
		// Replaces any earlier snapshot with a fresh save of the live scene.
		if(currentState) Destroy(currentState.gameObject);
		
		this.createCurrentState();
		currentState.save();
	}

	public void applyCurrentState()
	{		
		Debug.Log("applyCurrentState");
		currentState.apply();

		// After the AI has moved, a non-default state triggers saving the board one second later,
		// keyed by session, for onSessionState to read back.
		if(currentState.isPostAi && !currentState.isDefault) StartCoroutine(saveAiEndState()); 
		Destroy(currentState.gameObject);
		currentState = null;
	}

	public IEnumerator saveAiEndState() 
	{
		// After one second, a temporary State captures the scene, is stored, and is destroyed
		// again.
		yield return new WaitForSeconds(1);
		
		Debug.LogWarning("Saving aiEndState, this.currentSessionId: "+this.currentSessionId);
		State updatedState = State.createState(); 
		updatedState.save(); 
		this.saveAiEndState(updatedState);
		Destroy(updatedState.gameObject); 
	}

	public void saveAiEndState(State state)
	{
		// Same key that onSessionState checks; the value is the State's stringify output.
		PlayerPrefs.SetString("aiEndStateInSession_"+this.currentSessionId,state.stringify());
		PlayerPrefs.Save();
	}

	public void createHistoryItem()
	{
		// Built from the "HistoryItem" prefab in Resources and parented under the manager so it
		// persists.
		GameObject historyItemGO = (GameObject) GameObject.Instantiate(Resources.Load("HistoryItem") as GameObject);
		historyItemGO.transform.parent = transform;
		currentHistoryItem = (HistoryItem)historyItemGO.GetComponent(typeof(HistoryItem));
		this.replayIndex = ((HistoryItem[])GameObject.FindObjectsOfType(typeof(HistoryItem))).Length;

	}

	public void clearRecording()
	{
		this.clearHistory();

		if(currentState != null)
		{
			Destroy(currentState.gameObject);
			currentState = null;
		}

		isRecording = false;
	}

	public void clearHistory()
	{
		if(currentHistoryItem != null)
		{
			Destroy(currentHistoryItem.gameObject);
			currentHistoryItem = null;
		}
	}

	public void clearViewedHistory()
	{	
		// The true argument also includes inactive children; only finished items are destroyed,
		// and the current reference is cleared if it was one of them.
		Component[] allHistoryItems = transform.GetComponentsInChildren(typeof(HistoryItem),true);
		foreach(HistoryItem historyItem in allHistoryItems)
		{
			if(historyItem.done)
			{
				if(historyItem == currentHistoryItem) currentHistoryItem = null;
				Destroy(historyItem.gameObject);
			}
		}
	}

	public void showReplayHud()
	{
		GameObject replayHudGO = (GameObject) GameObject.Instantiate(Resources.Load("ReplayHud") as GameObject);
		replayHud = (ReplayHud) replayHudGO.GetComponent(typeof(ReplayHud));
	}

	public void clearReplayHud()
	{
		if(replayHud != null)
		{
			Destroy(replayHud.gameObject);
			replayHud = null;
		}
	}

	public void finishReplay(bool skipped)
	{
		Debug.Log("finishReplay, skipped = "+skipped);
		// Marking the item done makes isReplayPending false and lets clearViewedHistory remove it.
		this.currentHistoryItem.done = true;
		if(skipped) 
		{
			EventManager.trigger("skipReplay");
			sendReplayEndAnalytics("skip");
		} else {
			sendReplayEndAnalytics("end");
		}

		if(config.tutorial) // tutorial needs to progress into 'preTurn' phase
		{
			PlayerPrefs.SetString("tutorialPhase","preTurn");
			PlayerPrefs.Save();
		}

		// Every finished replay, skipped or not, ends with a request for the Comparison level.
		EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
	}
	
	public void sendReplayEndAnalytics(string outcome)
	{
		AnalyticsWrapper.sendEvent (
			"<levelPrefix>:"+outcome,
			JSON.Parse("{\"timer\":\"replay\", \"sendToServer\": true}").AsObject);
		
		AnalyticsWrapper.sendEvent (
			AnalyticsWrapper.turnTypePrefix()+"replay:done",
			JSON.Parse("{\"sendToMixpanel\": true}").AsObject);

		FlowManager.setScreenPhase("finished");
	}

	public void onManualTutorialStart()
	{
		// Both tutorial counters reset to 0 before the tutorial level is loaded.
		PlayerPrefs.SetInt("tutorialPlayerGems",0);
		PlayerPrefs.SetInt("current_tutorial_level", 0);

		EventManager.trigger("levelLoadRequest",new UnityScript.Lang.Array("Tutorial" + FlowManager.getCurrentTutorialLevel()));
		StartCoroutine(hideWebView());
	}

	public void activateRedo() 
	{
		// Needs an object tagged CurrentPlayer with a Moonster and a ReplayRecorder.
		GameObject currentPlayer = GameObject.FindGameObjectWithTag("CurrentPlayer");
		Moonster moonster = (Moonster) currentPlayer.GetComponent(typeof(Moonster));
		State redoState = stateForRedo;

		if(redoState != null) 
		{
			((ReplayRecorder)currentPlayer.GetComponent(typeof(ReplayRecorder))).createStep(ReplayEventTypes.redo, redoState);
			stateForRedo = redoState.previousState;

			Debug.Log("Applying stateForRedo");
			// Zeroing the velocities after the apply keeps earlier motion from carrying on; the
			// pull count is then decreased by one.
			redoState.apply (true);
			currentPlayer.rigidbody.velocity = Vector3.zero;
			currentPlayer.rigidbody.angularVelocity = Vector3.zero;
			moonster.pullsMadeThisTurn--;
			EventManager.trigger("redo");
		} else Debug.Log ("Nothing to redo");
	}
	
	public void onSessionDeselection()
	{
		inSession = false;
		sessionType = "uninitialized";
		gameCounter = 0;
		// A pending level-up comes first; otherwise Comparison is loaded unless it is already the
		// active scene.
		if(config.levelupPending) EventManager.trigger("levelLoadRequest",new UnityScript.Lang.Array("LevelUp"));
		else if(Application.loadedLevelName != "Comparison") EventManager.trigger("levelLoadRequest",new UnityScript.Lang.Array("Comparison"));
	}
	
	public void updateSessionWatchedReplayFlag(bool watched)
	{
		// The value is "True" or "False" from bool.ToString.
		PlayerPrefs.SetString(currentSessionId+"_watchedReplay",watched.ToString());
	}

	public bool getWatchedReplayFlag()
	{
		if(config.repeatReplay) return false; // testing/debugging only
		// A missing key reads as an empty string, which counts as not watched.
		string val = PlayerPrefs.GetString(currentSessionId+"_watchedReplay");
		return (val == "True" || val == "true");
	}
}
