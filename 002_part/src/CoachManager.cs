/*
 * Spawns one tutorial "coach" at a time by loading a prefab from Resources, instantiating it and
 * keeping its MoonsterCoach component in a static field shared by all callers. The tutorial and
 * show-once helpers build a name or check a PlayerPrefs flag, then go through spawnCoach, which
 * replaces any coach already alive.
 */
using System;

[System.Serializable]
public class CoachManager : UnityEngine.MonoBehaviour
{
	[System.NonSerialized]
	private static MoonsterCoach _currentCoach;

	public static MoonsterCoach getCurrentCoach ()
	{
		return _currentCoach;
	}

	public static MoonsterCoach spawnTutorialCoach (string suffix)
	{
		// The resource path joins a fixed folder prefix, the loaded level's name and the suffix,
		// e.g. level "L1" and suffix "a" give "TutorialChapters/MoonsterCoachL1.a".
		return spawnCoach("TutorialChapters/MoonsterCoach" + UnityEngine.Application.loadedLevelName + "." + suffix);
	}

	public static MoonsterCoach spawnCoachIfNotShownBefore (string coachPrefabName)
	{
		// have used this coach before?
		string hasShownKey;
		
		hasShownKey = coachPrefabName + "_shownBefore";
		// Only the key's presence is checked. It is written only after a coach really spawned, so
		// a missing prefab leaves the coach eligible to be shown later.
		if (!UnityEngine.PlayerPrefs.HasKey(hasShownKey)) {
			MoonsterCoach newCoach = spawnCoach(coachPrefabName);
			if (newCoach) {
				UnityEngine.PlayerPrefs.SetString(hasShownKey,"true");
				return newCoach;
			}
			
		} else {
			UnityEngine.Debug.Log(coachPrefabName + " shown before");
		}
		
		return null;
	}

	public static MoonsterCoach spawnCoach (string coachPrefabName)
	{
		UnityEngine.GameObject coachPrefab = UnityEngine.Resources.Load(coachPrefabName) as UnityEngine.GameObject;

		if (!coachPrefab)
		{
			UnityEngine.Debug.Log("Unable to find prefab " + coachPrefabName);
			((Config)UnityEngine.Object.FindObjectOfType(typeof(Config))).modalPopupActive = false;
			return null;
		}
	  
		// Keeps a single live coach: the previous instance's GameObject is destroyed before the
		// static field is pointed at the new one.
		if (_currentCoach)
		{
			UnityEngine.Debug.Log("CoachManager.spawnCoach called but we already have a coach instance, destroy the old one first");
			UnityEngine.Object.Destroy(_currentCoach.gameObject);
		}
		
		_currentCoach = (MoonsterCoach)((UnityEngine.GameObject)UnityEngine.Object.Instantiate(coachPrefab)).GetComponent(typeof(MoonsterCoach));
		return _currentCoach;
	}	
}
