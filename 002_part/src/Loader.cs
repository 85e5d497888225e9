/*
 * At launch, reports to analytics whether the previous run seems to have ended abnormally, based
 * on level markers left in PlayerPrefs. It then clears those markers and makes sure a Config
 * object and a persistent NativeDialogs object exist. Start runs these steps again if the app
 * resumes from a pause and finds that Config has disappeared.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[System.Serializable]
public class Loader : MonoBehaviour {
	public virtual void checkIfLastRunCrashe() {
		string levelEntered = null;
		string leavingLevel = null;
		string playingLevel = null;
		string deviceInfo = "SystemInfo.deviceModel:" + SystemInfo.deviceModel + "SystemInfo.deviceName:" + SystemInfo.deviceName + ", SystemInfo.graphicsMemorySize:" + SystemInfo.graphicsMemorySize + ", SystemInfo.operatingSystem:" + SystemInfo.operatingSystem + ", SystemInfo.systemMemorySize:" + SystemInfo.systemMemorySize + ", SystemInfo.processorType:" + SystemInfo.processorType + ", SystemInfo.processorCount:" + SystemInfo.processorCount + ", SystemInfo.graphicsShaderLevel:" + SystemInfo.graphicsShaderLevel;
		Debug.Log("deviceInfo: " + deviceInfo);
		// A pending load marker is checked before the playing marker. Each branch sends two
		// reports: a compact colon-separated event name, and a severity-tagged error carrying the
		// full device description.
		if (PlayerPrefs.HasKey("leaving_level") && PlayerPrefs.HasKey("loading_level")) {
			leavingLevel = (PlayerPrefs.GetString("leaving_level"));
			levelEntered = (PlayerPrefs.GetString("loading_level"));
			AnalyticsWrapper.sendEvent("assumedCrash:levelLoading:loading" + levelEntered + ":leaving" + leavingLevel + ":lastEvent-" + AnalyticsWrapper.getLastEventName() + ":" + SystemInfo.operatingSystem + ":" + SystemInfo.systemMemorySize + ":" + SystemInfo.deviceModel);
			deviceInfo += ", assumedCrash:levelLoading:loading" + levelEntered + ":leaving" + leavingLevel + ":lastEvent-" + AnalyticsWrapper.getLastEventName();
			AnalyticsWrapper.sendEvent(GA_Error.SeverityType.critical, deviceInfo);
			Debug.LogError("There was an assumed crash, loading level = " + levelEntered + ", leaving the level = " + leavingLevel);
		}
		else if (PlayerPrefs.HasKey("playing_level")) {
			playingLevel = (PlayerPrefs.GetString("playing_level"));
			AnalyticsWrapper.sendEvent("assumedCrash:levelPlaying:" + playingLevel + ":lastEvent-" + AnalyticsWrapper.getLastEventName() + ":" + SystemInfo.operatingSystem + ":" + SystemInfo.systemMemorySize + ":" + SystemInfo.deviceModel);
			deviceInfo += ", assumedCrash:levelPlaying:" + playingLevel + ":lastEvent-" + AnalyticsWrapper.getLastEventName();
			AnalyticsWrapper.sendEvent(GA_Error.SeverityType.critical, deviceInfo);
			Debug.LogError("There was an assumed crash, playing level = " + playingLevel);
		}
		else {
			AnalyticsWrapper.sendEvent("noCrash" + ":" + SystemInfo.operatingSystem + ":" + SystemInfo.systemMemorySize + ":" + SystemInfo.deviceModel);
			deviceInfo += ", noCrash";
			AnalyticsWrapper.sendEvent(GA_Error.SeverityType.info, deviceInfo);
		}
	}

	public virtual void Awake() {
		// The system tracker is spawned only when none exists and the "superUser" preference is
		// absent.
		if (!((GA_SystemTracker)(Object.FindObjectOfType(typeof(GA_SystemTracker)))) && !PlayerPrefs.HasKey("superUser")) Object.Instantiate((Resources.Load("GA_SystemTracker")));
	}

	public virtual void Start() {
		// The check must run before the markers are deleted below. Save persists the deletion, so
		// the next launch only reports a crash if a marker is written again.
		checkIfLastRunCrashe();
		PlayerPrefs.DeleteKey("leaving_level");
		PlayerPrefs.DeleteKey("loading_level");
		PlayerPrefs.DeleteKey("playing_level");
		PlayerPrefs.Save();
		if (PlayerPrefs.HasKey("firstFacebookConnect")) {
			// A first connection marker is turned into the lasting connected flag.
			PlayerPrefs.SetString("facebookConnected", "true");
			PlayerPrefs.Save();
		}
		// This wipes every preference, including the flag set just above.
		if (newUser) PlayerPrefs.DeleteAll();
		gradient = (tk2dBaseSprite)GameObject.Find("Background").GetComponent(typeof(tk2dBaseSprite));
		pattern = (tk2dBaseSprite)GameObject.Find("Pattern").GetComponent(typeof(tk2dBaseSprite));
		// The prefix match covers every 4.1.x release.
		if (SystemInfo.operatingSystem.StartsWith("Android OS 4.1")) {
			Debug.Log("Some Android 4.1 devices have shader caching bugs, clearing cache");
			Handheld.ClearShaderCache();
		}
		if (!((Config)Object.FindObjectOfType(typeof(Config)))) Object.Instantiate((Resources.Load("Config")));
		if (!((NativeDialogs)Object.FindObjectOfType(typeof(NativeDialogs)))) {
			GameObject ND = new GameObject("NativeDialogs");
			ND.AddComponent(typeof(NativeDialogs));
			// The object survives scene loads, and the existence check above keeps a rerun of
			// Start from creating a second one.
			Object.DontDestroyOnLoad(ND);
		}
	}

	public virtual void OnApplicationPause(bool isPaused) {
		// A set pattern means Start has already run, so a missing Config on resume is taken as a
		// reset, and the whole startup sequence runs again.
		if (!isPaused && pattern && !((Config)Object.FindObjectOfType(typeof(Config)))) {
			Debug.Log("Resumed after reset");
			Start();
		}
	}

	public bool newUser;
	private tk2dBaseSprite gradient;
	private tk2dBaseSprite pattern;
}
