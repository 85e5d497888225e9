/*
 * Turns game events into analytics calls. Event names may carry placeholders such as
 * <levelPrefix>, <sessionType>, <source> and <gender>, which parseEventName expands from scene
 * objects and stored state. The event is then sent as a GA design event, and a copy goes to the
 * web view when its options ask for server or Mixpanel delivery. Every sendEvent overload ends in
 * the one taking options and a value, where a "timer" option replaces the value with a duration
 * measured since startTimer. Start must run first so that <levelPrefix> and the viral source can
 * be expanded.
 */
using UnityEngine;
using SimpleJSON;
using Boo.Lang;
using System;
using System.Collections.Generic;

[System.Serializable]
public class AnalyticsWrapper : MonoBehaviour {
	[System.NonSerialized]
	public static bool analyticsEnabled = true;
	[System.NonSerialized]
	public static bool userAcquiredVirally;
	[System.NonSerialized]
	public static bool userActivated;
	[System.NonSerialized]
	public static JSONClass userDemoGroup;
	[System.NonSerialized]
	public static bool playedInPreviousVisit;
	public bool sendAnalyticsFromEditor;
	[System.NonSerialized]
	static FlowManager flowManager;
	[System.NonSerialized]
	static Dictionary<string, double> activeTimerStartTimes = new Dictionary<string, double>();
	
	/// <summary>
	/// Adapts a typed handler to EventManager's ICallable; only the first argument is passed on,
	/// cast to T, so a call with no argument or the wrong type throws.
	/// </summary>
	class Callable<T> : ICallable {
		Action<T> handler;
		
		public Callable(Action<T> handler) {
			this.handler = handler;
		}
		
		public object Call(object[] args) {
			this.handler((T) args[0]);
			return null;
		}
	}
	
	public virtual void Start() {
		EventManager.subscribe("analyticsEvent", new Callable<JSONClass>(this.onAnalyticsEvent), this);
		EventManager.subscribe("firstLogin", new Callable<JSONNode>(this.onFirstLogin), this);
		
		// Only the presence of each key is checked, so the value stored under it does not matter.
		userAcquiredVirally = PlayerPrefs.HasKey("userAcquiredVirally");
		userActivated = PlayerPrefs.HasKey("UserActivated");
		// Kept in a static field so that static methods such as parseEventName can reach it; each
		// Start overwrites it.
		flowManager = (FlowManager) this.GetComponent(typeof(FlowManager));
	}
	
	/// <summary>
	/// Builds a name such as "&lt;levelPrefix&gt;:goToBackground:adDisplayed:" plus the screen
	/// phase. It sends only when a Config exists and the tutorial is off, and sendToServer makes
	/// the web view get a copy.
	/// </summary>
	public virtual void OnApplicationPause(bool isPaused) {
		string eventName = "<levelPrefix>:";
		Config config = (Config) UnityEngine.Object.FindObjectOfType(typeof(Config));
		if ((config) && (config.tutorial) == false) {
			if (isPaused) eventName = eventName + "goToBackground:";
			else eventName = eventName + "returnFromBackground:";
			AdsManager adsManager = (AdsManager) this.GetComponent(typeof(AdsManager));
			if ((adsManager) && (adsManager.adDisplayed)) eventName = eventName + "adDisplayed:";
			AnalyticsWrapper.sendEvent(eventName + FlowManager.getScreenPhase(), JSON.Parse("{\"sendToServer\": true}").AsObject);
		}
	}
	
	public virtual void onFirstLogin(JSONNode messageObject) {
		if (messageObject["virallyAcquired"].AsBool) {
			userAcquiredVirally = true;
			PlayerPrefs.SetInt("userAcquiredVirally", 1);
		}
		AnalyticsWrapper.sendEvent("firstLogin:<source>");
	}
	
	/// <summary>
	/// Uses the local clock, so its values are meaningful only when compared with each other, as
	/// the timers do.
	/// </summary>
	public static double getEpochTime() {
		DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		return ((DateTime.Now - Jan1st1970).TotalSeconds);
	}
	
	public static string turnTypePrefix() {
		Config config = (Config) UnityEngine.Object.FindObjectOfType(typeof(Config));
		ReplayManager replayManager = (ReplayManager) UnityEngine.Object.FindObjectOfType(typeof(ReplayManager));
		// Needs a Config in the scene. Tutorial levels are counted from zero, so level 2 gives
		// "tutorial:3:". The async branch leaves <sessionType> for parseEventName to fill.
		return ((config.tutorial) ? ("tutorial:" + (FlowManager.getCurrentTutorialLevel() + 1) + ":") : ((config.passAndPlay) ? "passAndPlay:" : "async:<sessionType>:"));
	}
	
	public static void setDemoGroup(JSONClass data) {
		userDemoGroup = data;
		WebViewObject.send("userInfo", data);
	}
	
	public static string parseEventName(string eventName) {
		// <levelPrefix> must be replaced before <sessionType>, because turnTypePrefix can insert a
		// <sessionType> placeholder.
		if (flowManager) eventName = eventName.Replace("<levelPrefix>", turnTypePrefix() + flowManager.getCurrentScreen());
		ReplayManager replayManager = (ReplayManager) UnityEngine.Object.FindObjectOfType(typeof(ReplayManager));
		if (replayManager) eventName = eventName.Replace("<sessionType>", replayManager.sessionType);
		eventName = eventName.Replace("<screenPhase>", FlowManager.getScreenPhase());
		if (userAcquiredVirally) eventName = eventName.Replace("<source>", "source:unknown:viral");
		else eventName = eventName.Replace("<source>", "source:unknown");
		// Until setDemoGroup has stored data, the demographic placeholders stay in the name as
		// literal text.
		if ((object) userDemoGroup != null) {
			eventName = eventName.Replace("<gender>", ((string) userDemoGroup["gender"]));
			eventName = eventName.Replace("<age>", ((string) userDemoGroup["age_range"]));
			eventName = eventName.Replace("<locale>", ((string) userDemoGroup["locale"]));
		}
		return eventName;
	}
	
	public static void sendEvent(string eventName) {
		sendEvent(eventName, new JSONClass());
	}
	
	public static void sendEvent(string eventName, JSONClass options) {
		float value = 0;
		// With no "value" key the caller's options object is marked ignoreValue, and GA then
		// receives an event without a value.
		if (!(options.HasKey("value"))) options["ignoreValue"] = new JSONData(true);
		else value = options["value"].AsFloat;
		sendEvent(eventName, options, value);
	}
	
	public static void sendEvent(string eventName, float value) {
		sendEvent(eventName, new JSONClass(), value);
	}
	
	public static void sendEvent(string eventName, JSONClass options, float value) {
		// The last event name is stored, and any timer is read, even when analytics is disabled.
		// Timers are read with clearTimer false, so they keep running.
		setLastEventName(eventName);
		if ((options["timer"] != null)) {
			value = ((float) timeSinceStarted(((string) options["timer"]), false));
			options["value"] = new JSONData(value);
			// A duration of 0 means no start time was found. ignoreValue then stays set, and the
			// event goes out without a value.
			if ((value == 0)) Debug.LogWarning("Trying to send duration event for timer " + (string) options["timer"] + " but there's no start time for it");
			else options.Remove("ignoreValue");
		}
		if (analyticsEnabled == false) return ;
		eventName = parseEventName(eventName);
		JSONClass parsedOptions = JSON.Parse("{\"eventName\":\"" + eventName + "\"" + "}").AsObject;
		if (options["ignoreValue"].AsBool) {
			Debug.Log("Sending design event: " + eventName);
			GA.API.Design.NewEvent(eventName);
		}
		else {
			Debug.Log("Sending design event: " + eventName + ", data = " + value);
			GA.API.Design.NewEvent(eventName, value);
			parsedOptions["eventData"] = new JSONData(value);
		}
		if (options["sendToMixpanel"].AsBool || options["sendToServer"].AsBool) {
			// The web view receives the whole options object as eventData, which replaces the
			// numeric value set above.
			parsedOptions["eventData"] = options;
			Debug.Log("sending to webview, event = " + parsedOptions.ToString());
			WebViewObject.send("analyticsEvent", parsedOptions);
		}
	}
	
	/// <summary>
	/// Error events bypass analyticsEnabled and do not update the last event name.
	/// </summary>
	public static void sendEvent(GA_Error.SeverityType severity, string message) {
		message = parseEventName(message);
		Debug.Log("Sending " + severity + " error event, message = " + message);
		GA.API.Error.NewEvent(severity, message);
	}
	
	public static void sendPaymentEvent(string eventName, string currency, float value) {
		if (analyticsEnabled == false) return ;
		eventName = parseEventName(eventName);
		Debug.Log("Sending business event: " + eventName + ", currency = " + currency + ", value = " + value);
		// The amount is sent in cents, rounded to the nearest, so 4.99 is sent as 499.
		GA.API.Business.NewEvent(eventName, currency, ((int) Math.Round(value * 100)));
	}
	
	public virtual void onAnalyticsEvent(JSONClass messageObject) {
		JSONClass eventObject = ((JSONClass) messageObject["data"]);
		string category = ((string) eventObject["category"]);
		string eventName = ((string) eventObject["eventName"]);
		// Phase tracking runs before the enabled check. "async:sessionList:lobby:itemSelected"
		// sets the phase to "lobby:itemSelected".
		if ((eventObject.HasKey("options")) && (eventObject["options"].AsObject.HasKey("sendToServer")) && eventName.StartsWith("async:sessionList:") && (eventName.EndsWith(":itemSelected"))) FlowManager.setScreenPhase(eventName.Replace("async:sessionList:", string.Empty));
		if (analyticsEnabled == false) return ;
		// Only the "Design" category is forwarded; other categories are ignored.
		if (category == "Design") {
			if ((eventObject["options"] != null)) AnalyticsWrapper.sendEvent(eventName, eventObject["options"].AsObject);
			else AnalyticsWrapper.sendEvent(eventName);
		}
	}
	
	public static void startTimer(string timerName) {
		startTimer(timerName, false);
	}
	
	public static void startTimer(string timerName, bool persistent) {
		double epochTime = getEpochTime();
		// Starting a timer that is already running restarts it from now.
		if (activeTimerStartTimes.ContainsKey(timerName)) activeTimerStartTimes[timerName] = epochTime;
		else activeTimerStartTimes.Add(timerName, epochTime);
		if (persistent) {
			// Stored as a round-trip string, since a float steps by 128 s around 1.7e9 epoch seconds.
			PlayerPrefs.SetString("timer_" + timerName, epochTime.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
			PlayerPrefs.Save();
		}
	}
	
	public static double timeSinceStarted(string timerName) {
		return timeSinceStarted(timerName, true);
	}
	
	/// <summary>
	/// Returns 0 when neither memory nor PlayerPrefs holds a start time, and sendEvent reads 0 as a
	/// missing timer.
	/// </summary>
	public static double timeSinceStarted(string timerName, bool clearTimer) {
		if (!(activeTimerStartTimes.ContainsKey(timerName))) {
			// A persisted start time is loaded into memory on first use (one stored as a float by an
			// earlier version is still read), and a clear removes it from both.
			if (PlayerPrefs.HasKey("timer_" + timerName)) activeTimerStartTimes.Add(timerName, double.Parse(PlayerPrefs.GetString("timer_" + timerName, PlayerPrefs.GetFloat("timer_" + timerName).ToString("R", System.Globalization.CultureInfo.InvariantCulture)), System.Globalization.CultureInfo.InvariantCulture)); else { 
				return 0;
			}
		}
		double duration = (getEpochTime() - activeTimerStartTimes[timerName]);
		if (clearTimer) {
			activeTimerStartTimes.Remove(timerName);
			PlayerPrefs.DeleteKey("timer_" + timerName);
		}
		return duration;
	}
	
	public static object accumulate(string counterName) {
		string playerPrefsKey = counterName + "Counter";
		object result = null;
		// The first call for a name returns 1, and each later call returns one more. The value is
		// returned boxed as an int, and PlayerPrefs.Save is not called here.
		if (PlayerPrefs.HasKey(playerPrefsKey)) result = PlayerPrefs.GetInt(playerPrefsKey) + 1;
		else result = 1;
		PlayerPrefs.SetInt(playerPrefsKey, (int) result);
		return result;
	}
	
	public static void setLastEventName(string eventName) {
		PlayerPrefs.SetString("lastAnalyticsEventName", eventName);
		// Saved at once rather than left until PlayerPrefs is written out later.
		PlayerPrefs.Save();
	}
	
	public static string getLastEventName() {
		string value = null;
		if (PlayerPrefs.HasKey("lastAnalyticsEventName")) value = PlayerPrefs.GetString("lastAnalyticsEventName");
		else value = "noEventName";
		return value;
	}
}
