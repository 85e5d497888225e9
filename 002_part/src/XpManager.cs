/*
 * Tracks XP, level and won gems in static fields and exposes them through static getters, so the
 * bar and other callers need no reference. Awake registers the single instance whose JSON table
 * gives XP per level, and takes updates pushed from the server. A turn's gems set pendingXpReward,
 * which the profile bar animates and then passes to award. award and addWonGems report each change
 * back to the web view and raise xpChanged.
 */
using UnityEngine;
using System;
using Boo.Lang;
using SimpleJSON;

[System.Serializable]
public class XpManager : MonoBehaviour {
	[System.NonSerialized]
	public static int pendingXpReward;
	[System.NonSerialized]
	private static Config config;
	[System.NonSerialized]
	private static ReplayManager replayManager;

	[System.NonSerialized]
	private static int _currentXp;
	[System.NonSerialized]
	private static int _xpInCurrentLevel;
	[System.NonSerialized]
	private static int _currentLevel;
	[System.NonSerialized]
	private static int _wonGems;

	[System.NonSerialized]
	private static XpManager _instance;
	
    public JSONClass xpPerLevel;
	public JSONClass ensureLevelupConditions;
	public float xpPerGem;
	public int xpForInspection;

	public static int xpToLevelUp () {
		return getXpPerLevel(getCurrentLevel());
	}
	
	/// <summary>
	/// Scans keys 0 to level, so the last key at or below level wins. For example, with keys
	/// "0":500 and "5":800, level 3 gives 500 and level 7 gives 800. With no key at or below level
	/// the result is 0. With no instance or no table it is 500.
	/// </summary>
	public static int getXpPerLevel (int level) {
		int result = 0;

		if (_instance && _instance.xpPerLevel != null) {
			for (int i = 0; i <= level; i++) {
				if (_instance.xpPerLevel.AsObject.HasKey(i.ToString())) {
					result = _instance.xpPerLevel.AsObject[i.ToString()].AsInt;
				}
           	}
		} else {
			result = 500;
		}

        return result;
	}
	
    public static int getCurrentXp () {
        return _currentXp;
    }

    public static int getXpInCurrentLevel () {
        return _xpInCurrentLevel;
    }

    public static int getCurrentLevel () {
        return _currentLevel;
    }

    public static int getWonGems () {
        return _wonGems;
    }

    /// <summary>
    /// Allows at most one level-up per call, carrying the rest forward. For example, with a
    /// threshold of 500 and 450 XP in the level, awarding 200 gives 650, which becomes 150 at the
    /// next level.
    /// </summary>
    public static void award (int amount) {
        Debug.Log(amount + " xp awarded");

        _currentXp += amount;
        _xpInCurrentLevel += amount;

        if (_xpInCurrentLevel >= xpToLevelUp()) {
            _xpInCurrentLevel -= xpToLevelUp();
            _currentLevel += 1;

			int turnsSinceLastLevelup = PlayerPrefs.GetInt("asyncTurnsThisLevelCounter", 0);
            AnalyticsWrapper.sendEvent(AnalyticsWrapper.turnTypePrefix() + "levelUp", JSON.Parse(
				"{\"sendToMixpanel\": true, \"recurringEvent\": true, " +
				"\"newLevel\": " + _currentLevel + ", " +
				"\"turnsSinceLastLevelUp\": " + turnsSinceLastLevelup + "}"
			).AsObject);

			// Resets the per-level turn counter that was just reported in the levelUp event.
			PlayerPrefs.SetInt("asyncTurnsThisLevelCounter", 0);
        }
        
        onXpChanged();
		pendingXpReward = 0;
    }
	
	/// <summary>
	/// Sends a snapshot of all four values to the web view, then notifies local listeners.
	/// </summary>
	public static void onXpChanged () {
		JSONClass result = JSON.Parse(
				"{" +
				"\"currentXp\": " + _currentXp + "," +
				"\"xpInCurrentLevel\": " + _xpInCurrentLevel + "," +
				"\"currentLevel\": " + _currentLevel + "," +
				"\"wonGems\": " + _wonGems +
			"}").AsObject;
		
		WebViewObject.send("updatedXp", result);
		EventManager.trigger("xpChanged");
    }
    
	public static void addWonGems (int amount) {
		_wonGems += amount;
		onXpChanged();
	}

    /// <summary>
    /// Needs a Config on the same GameObject. applyOverrides receives this instance before the
    /// subscriptions are made.
    /// </summary>
    public virtual void Awake () {
        _instance = this;

		config = ((Config)GetComponent( typeof(Config) ));
		config.applyOverrides(this);

		// Server values overwrite the local ones and raise xpChanged without sending back to the
		// web view.
		EventManager.subscribe("updatedXpFromServer", delegate(JSONNode messageObject) {
				Debug.Log("got XP from JS, messageObject = " + messageObject.ToString());
				_currentXp = messageObject["data"]["currentXp"].AsInt;
				_xpInCurrentLevel = messageObject["data"]["xpInCurrentLevel"].AsInt;
				_currentLevel = messageObject["data"]["currentLevel"].AsInt;
				_wonGems = messageObject["data"]["wonGems"].AsInt;
				EventManager.trigger("xpChanged");
			}, this);

		EventManager.subscribe("gemsCollectedInTurn", onGemsCollectedInTurn, this);
	}

	/// <summary>
	/// Sets pendingXpReward rather than adding to it, so an unconsumed earlier reward is replaced.
	/// For example, 3 gems at an xpPerGem of 10 gives 30. Pass-and-play leaves the previous value
	/// in place.
	/// </summary>
	public virtual void onGemsCollectedInTurn (int gemsCollectedInTurn) {
		if (!replayManager) {
			replayManager = ((ReplayManager)FindObjectOfType( typeof(ReplayManager) ));
		}

		if (!config.passAndPlay) {
			// Every non pass-and-play turn earns xpPerGem for each gem gained; a turn that lost gems
			// earns nothing.
			pendingXpReward = (int)(Mathf.Max(0, gemsCollectedInTurn) * xpPerGem);
		}
	}

	/// <summary>
	/// Reads replayManager, which is assigned only in onGemsCollectedInTurn. The gamesCompleted
	/// check adds one for the current game and needs a win. The turnsCompleted check does not.
	/// </summary>
	public virtual void checkEnsureLevelUpconditions () {
		string levelKey = getCurrentLevel().ToString();
		if (ensureLevelupConditions == null || !ensureLevelupConditions.HasKey(levelKey)) {
			return;
		}

		JSONClass conditions = ensureLevelupConditions[levelKey].AsObject;
		
		bool wasWon = replayManager && replayManager.currentState && replayManager.currentState.winnerNumber == config.loggedInPlayerNumber;

		if (conditions.HasKey("gamesCompleted") && wasWon && PlayerPrefs.GetInt("gamesCompletedCounter") + 1 >= conditions["gamesCompleted"].AsInt) {
			ensureLevelup();
		} else if (conditions.HasKey("turnsCompleted") && PlayerPrefs.GetInt("asyncTurnCompletedCounter") >= conditions["turnsCompleted"].AsInt) {
			ensureLevelup();
		}
	}

	/// <summary>
	/// Raises XP in the level so that the pending reward will cross the threshold. For example,
	/// with a threshold of 500 and 30 pending, the limit is 470. XP of 200 becomes min(570, 500) =
	/// 500, and awarding the 30 then levels up.
	/// </summary>
	public virtual void ensureLevelup () {
		int currentMaxXpBeforeNextLevelUp = xpToLevelUp() - pendingXpReward;

		if (getXpInCurrentLevel() < currentMaxXpBeforeNextLevelUp) {
			_xpInCurrentLevel = Mathf.Min(currentMaxXpBeforeNextLevelUp + 100, xpToLevelUp());
		}
	}
}
