/*
 * Decides which arena scene to load and raises a "levelLoadRequest" event instead of loading the
 * scene directly. A flag drops further requests until OnLevelWasLoaded reports that the pending
 * load finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[System.Serializable]
public class LevelManager : MonoBehaviour {
	public virtual void Start() {
		config = (Config)Object.FindObjectOfType(typeof(Config));
		replayManager = (ReplayManager)Object.FindObjectOfType(typeof(ReplayManager));
	}

	public virtual void Update() {}

	public virtual void OnLevelWasLoaded() {
		currentlyLoadingLevel = false;
	}

	private bool currentlyLoadingLevel;
	private Config config;
	private ReplayManager replayManager;

	/// <summary>
	/// Opponent level gates arenas, and an AI opponent is treated as level 99999, so every allowing
	/// item counts.
	/// </summary>
	public virtual string getRandomArenaName() {
		List<int> arenasAvailable = new List<int>();
		int playerLevel = replayManager.getOpponentLevel();
		if (replayManager.isOpponentAi()) playerLevel = 99999;
		ContentManager.iterateItems(false, (SimpleJSON.JSONClass contentItem) => {
			if (contentItem.HasKey("allowArena") && contentItem["unlocksAtLevel"].AsInt <= playerLevel)
				arenasAvailable.Add(contentItem["allowArena"].AsInt);
			// A disallow only removes an arena already added earlier in the iteration, and never
			// the last remaining one. With items "allow 1 at level 0", "allow 2 at level 5" and
			// "disallow 1", and opponent level 3, the list stays [1] and the result is "Level1".
			if (contentItem.HasKey("disallowArena") && arenasAvailable.Count > 1)
			{
				int disallowedIndex = arenasAvailable.IndexOf(contentItem["disallowArena"].AsInt);
				if (disallowedIndex >= 0) arenasAvailable.RemoveAt(disallowedIndex);
			}
		});
		// If no item allows an arena, the list is empty and the index lookup throws.
		int arenaIndex = UnityEngine.Random.Range(0, arenasAvailable.Count);
		return "Level" + arenasAvailable[arenaIndex];
	}

	public virtual void loadLevel(int levelNumber) {
		string levelName = null;
		foreach (Inspector i in (Inspector[])Object.FindObjectsOfType(typeof(Inspector)))
		{
			i.isEnabled = false;
		}
		if (isLowEndDevice()) {
			Debug.Log("running on a low end device");
			QualitySettings.masterTextureLimit = 1;
		}
		else QualitySettings.masterTextureLimit = 1;
		// A levelNumber of -1 means pick automatically. A stored recently unlocked arena takes
		// priority over a random pick and is used as the scene name as is.
		if (levelNumber != -1) levelName = "Level" + levelNumber;
		else if (PlayerPrefs.HasKey("recentlyUnlockedArena")) {
			levelName = (PlayerPrefs.GetString("recentlyUnlockedArena"));
			Debug.Log("Forcing recentlyUnlockedArena " + levelName);
			// The key is kept while a load is pending, so the forced arena is not consumed by a
			// dropped request.
			if (!currentlyLoadingLevel) PlayerPrefs.DeleteKey("recentlyUnlockedArena");
		}
		else levelName = getRandomArenaName();
		Debug.Log("loadLevel, levelNumber = " + levelNumber + ", levelName = " + levelName);
		// Requests arriving while a load is pending are logged and dropped.
		if (!currentlyLoadingLevel) {
			currentlyLoadingLevel = true;
			Debug.Log("start  " + levelName);
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array(levelName));
		}
	}

	public virtual bool isLowEndDevice() {
		return false;
	}
}
