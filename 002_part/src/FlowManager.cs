/*
 * Tracks which screen and phase the app is in, for both the native scene and the web view that can
 * be shown over it, and sends a "leaving" analytics event before each change and an "entering"
 * event after it. Through EventManager subscriptions it also routes startup: after the web view
 * initializes, loadFirstScene picks the customize, tutorial, Facebook connect, push permission or
 * login path, and the settings and up-to-date messages then lead to the session list. Screen and
 * phase state is held in static fields, so the static helpers rely on the instance set in Awake.
 * Start must run before the events arrive, because it registers the handlers and loads the local
 * content items. Back-button, pause, quit and feedback handling also pass through here.
 */
using UnityEngine;
using SimpleJSON;
using System;

[System.Serializable]
public class FlowManager : MonoBehaviour
{
    /// <summary>
    /// Set by onLoadLevelRequest just before a scene load starts, so OnLevelWasLoaded can report
    /// the screen that was left.
    /// </summary>
    public static string lastLoadedScreen;
    /// <summary>
    /// Holds the phase replaced by the latest setScreenPhase call, whichever context (web view or
    /// native) that call targeted.
    /// </summary>
    public static string lastScreenPhase;
    /// <summary>
    /// Screen name reported while the web view is visible; it changes only through
    /// onWebViewScreenChange.
    /// </summary>
    static string currentWebViewScreenName;
    /// <summary>
    /// The web view and the native scene keep separate phases; getScreenPhase returns the one for
    /// whichever is visible.
    /// </summary>
    static string currentScreenPhase;
    static string currentWebViewPhase;
    /// <summary>
    /// Assigned in Awake; the static leaving/entering helpers call getCurrentScreen through it, so
    /// they need a FlowManager that has already woken.
    /// </summary>
    static FlowManager instance;
    /// <summary>
    /// True from the moment a connection request is sent until onUpToDate arrives or a
    /// pause-triggered restart clears it.
    /// </summary>
    static bool attemptingLogin;
    /// <summary>
    /// Set on the first onUpToDate and never cleared in this class; it decides between the "ready"
    /// and "preReady" session-list phases.
    /// </summary>
    static bool upToDateOnce;
    /// <summary>
    /// Gates the scene-load state events and the launch event on resume until onWebviewInitialized
    /// has run.
    /// </summary>
    bool webViewInitialized = false;
    /// <summary>
    /// Together with backActionActivated, this makes one press of Escape fire one back action, no
    /// matter how many frames it is held.
    /// </summary>
    bool backButtonPressed;
    bool backActionActivated;
    Config config;
    PushNotifications pushNotificationManager;
    /// <summary>
    /// Set only when loadFirstScene finds every onboarding step done; gates the startup
    /// loading-time event in onUpToDate.
    /// </summary>
    bool previouslyFinishedActivationFlow = false;
    /// <summary>
    /// Start overwrites this with the parsed localEconomySettings resource before any content items
    /// are set.
    /// </summary>
    JSONClass localEconomySettings = JSON.Parse(@"{""defaultCurrencyBalance"":10000,""rewardAmounts"":[100,200,500,1000,2000,5000],""rewardImages"":[""small"",""small"",""medium"",""large"",""large"",""huge""],""rewardChances"":[0.05,0.15,0.35,0.25,0.15,0.05],""XpManager"":{""xpPerLevel"":{""0"":1500,""2"":4800,""3"":6000,""10"":15000}},""winningReward"":2500,""losingReward"":1000,""levelupReward"":1000,""powerupSpinPrice"":0,""redoPrice"":500,""adsProvidersByPriority"":[],""allowedPowerupTypesByName"":[""Randomize"",""Booster"",""BulletTime"",""Shield"",""Mines"",""Magnet"",""Thief""],""allowedPowerupPrices"":[250,0,150,250,250,400,500],""powerupsBySlotmachine"":false,""coinPacks"":[{""coinsAmount"":10000,""price"":1.99},{""coinsAmount"":30000,""price"":4.99},{""coinsAmount"":70000,""price"":9.99}],""contentExposureItems"":[{""id"":""arena_first"",""itemType"":""ARENA"",""title"":""YOUR FIRST ARENA"",""subtitle"":""Crush the colored obstacles to open up this arena"",""spriteName"":""content_teleportsAndBumpersIcon"",""unlocksAtLevel"":0,""isUnlocked"":true,""price"":0,""allowArena"":201},{""id"":""powerup_Multiply"",""itemType"":""POWER"",""title"":""MULTIPLIER"",""subtitle"":""Double your gems"",""spriteName"":""content_MultiplyIcon"",""unlocksAtLevel"":1,""isUnlocked"":false,""price"":10000,""includeInShuffle"":true,""availableCount"":2,""incrementPowerupsPerTurn"":2},{""id"":""powerup_ForceField"",""itemType"":""GAME CHANGER"",""title"":""FORCE FIELD"",""subtitle"":""Protect yourself"",""spriteName"":""content_ForceFieldIcon"",""unlocksAtLevel"":3,""isUnlocked"":false,""price"":10000},{""id"":""powerup_Thief"",""itemType"":""POWER"",""title"":""BURGLAR KEY"",""subtitle"":""Steal from opponent cave"",""spriteName"":""content_powerSwitchIcon"",""unlocksAtLevel"":4,""isUnlocked"":false,""price"":20000},{""id"":""powerup_Mines"",""itemType"":""ARENA"",""title"":""MINES"",""subtitle"":""Body parts floating in the air"",""spriteName"":""content_MinesIcon"",""unlocksAtLevel"":6,""isUnlocked"":false,""price"":20000,""includeInShuffle"":true,""incrementPowerupsPerTurn"":1},{""id"":""arena_roundAbouts"",""itemType"":""ARENA"",""title"":""CAROUSEL ARENA"",""subtitle"":""Take a spin around this new arena"",""spriteName"":""content_teleportsAndBumpersIcon"",""unlocksAtLevel"":8,""isUnlocked"":false,""price"":20000,""allowArena"":202},{""id"":""powerup_Shield"",""itemType"":""POWER"",""title"":""SHIELD"",""subtitle"":""Protect yourself"",""spriteName"":""content_ShieldIcon"",""unlocksAtLevel"":10,""isUnlocked"":false,""price"":10000,""includeInShuffle"":true,""incrementPowerupsPerTurn"":1},{""id"":""arena_grid"",""itemType"":""ARENA"",""title"":""GRID ARENA"",""subtitle"":""Struggle through this gris to reach the fuse box"",""spriteName"":""content_teleportsAndBumpersIcon"",""unlocksAtLevel"":12,""isUnlocked"":false,""price"":20000,""allowArena"":203},{""id"":""powerup_SuperJackpot"",""itemType"":""POWER"",""title"":""SUPER JACKPOT"",""subtitle"":""Jackpots everywhere"",""spriteName"":""content_SuperJackpotIcon"",""unlocksAtLevel"":14,""isUnlocked"":false,""price"":10000,""includeInShuffle"":true},{""id"":""powerup_BulletTime"",""itemType"":""POWER"",,""title"":""SLOW MOTION"",""subtitle"":""Matrix is the best movie ever!"",""spriteName"":""content_BulletTimeIcon"",""unlocksAtLevel"":16,""isUnlocked"":false,""price"":10000,""includeInShuffle"":true},{""id"":""arena_pinball"",""itemType"":""ARENA"",""title"":""PINBALL ARENA"",""subtitle"":""Can you navigate this bouncy arena?"",""spriteName"":""content_teleportsAndBumpersIcon"",""unlocksAtLevel"":18,""isUnlocked"":false,""price"":20000,""allowArena"":204,""disallowArena"":201},{""id"":""powerup_Ghost"",""itemType"":""POWER"",""title"":""GHOST"",""subtitle"":""Casper is my name!"",""spriteName"":""content_GhostIcon"",""unlocksAtLevel"":20,""isUnlocked"":false,""price"":20000,""includeInShuffle"":true},{""id"":""powerup_Magnet"",""itemType"":""POWER"",""title"":""SUNDROP MAGNET"",""subtitle"":""Sundrops cuming atcha!"",""spriteName"":""content_MagnetIcon"",""unlocksAtLevel"":22,""isUnlocked"":false,""price"":20000,""includeInShuffle"":true}]}").AsObject;

	/// <summary>
	/// Inside the web view this is the name the web view last reported. Otherwise it is the scene
	/// name, sometimes with a suffix: "Comparison" gains ":" plus the comparison screen's current
	/// state name, and "DailyReward" becomes "DailyReward:spinned" after the spin.
	/// </summary>
	public string getCurrentScreen()
	{
		string screenName = null;	
		
		if(WebViewObject.isViewVisible()) {
			screenName = currentWebViewScreenName;
		} else {
			screenName = Application.loadedLevelName;
			if(screenName == "Comparison") {
				screenName += ":" + ((ComparisonScreen)GameObject.FindObjectOfType(typeof(ComparisonScreen))).currentStateName;
			} else if(screenName == "FirstFacebookConnect" && PlayerPrefs.HasKey("pushPermissionRequested")) {
				screenName = "LateFacebookConnect";
			} else if(screenName == "DailyReward") {
				var dailyRewardLogic = GameObject.FindObjectOfType(typeof(DailyRewardLogic)) as DailyRewardLogic;
				if(dailyRewardLogic && dailyRewardLogic.spinned) {
					screenName += ":spinned";
				}
			}
		}

		return screenName;
	}

	public static string getScreenPhase()
	{
		if(WebViewObject.isViewVisible()) {
			return currentWebViewPhase;
		} else {
			return currentScreenPhase;
		}
	}

	public static void setScreenPhase(string newPhase)
	{
		setScreenPhase(newPhase, "no");
	}

	/// <summary>
	/// inWebView is "yes" (web view), "no" (native) or "all", which resolves to whichever is
	/// visible now. Any other string stores into the native phase but sends neither event, because
	/// the send helpers match none of their conditions.
	/// </summary>
	public static void setScreenPhase(string newPhase, string inWebView)
	{
		if(inWebView == "all") {
			if(WebViewObject.isViewVisible()) {
				inWebView = "yes";
			} else {
				inWebView = "no";
			}
		}
		// The leaving event runs before the assignment so it reports the old phase, and the
		// entering event afterwards reports the new one.
		sendLeavingStateEvent(inWebView);
		if(inWebView == "yes") {
			lastScreenPhase = currentWebViewPhase;
			currentWebViewPhase = newPhase;
		} else {
			lastScreenPhase = currentScreenPhase;
			currentScreenPhase = newPhase;
		}
		sendEnteringStateEvent(inWebView);
	}

	public static void sendLeavingStateEvent(string inWebView)
	{
		// An event is sent only when the targeted context is the one on screen; "all" always
		// sends. For example, setScreenPhase("x","yes") while the web view is hidden updates
		// currentWebViewPhase without sending anything.
		if(inWebView == "all" || (inWebView == "yes" && WebViewObject.isViewVisible()) || (inWebView == "no" && !WebViewObject.isViewVisible())) {
			sendStateChangeEvent("leaving", instance.getCurrentScreen(), getScreenPhase());
		}
	}

	public static void sendEnteringStateEvent(string inWebView)
	{
		if(inWebView == "all" || (inWebView == "yes" && WebViewObject.isViewVisible()) || (inWebView == "no" && !WebViewObject.isViewVisible())) {
			sendStateChangeEvent("entering", instance.getCurrentScreen(), getScreenPhase());
		}
	}

	/// <summary>
	/// Events are dropped, with only a log line, until the WebViewObject instance is initialized.
	/// The payload is built by string concatenation and then parsed.
	/// </summary>
	public static void sendStateChangeEvent(string direction, string screenName, string phaseName)
	{
		if(!WebViewObject.isInstanceInitialized()) {
			Debug.Log("WebViewObject not yet initd, not sending " + 
				direction + " " + screenName + "/" + phaseName);
			return;
		}
		AnalyticsWrapper.sendEvent(direction + "State", JSON.Parse("{\"sendToServer\": true, " +
			"\"screenName\": \"" + screenName + "\", " +
			"\"screenPhase\": \"" + phaseName + "\"}").AsObject);
	}

	public static int getCurrentTutorialLevel()
	{
		// Returns 0 when no tutorial progress has been stored yet, which loadFirstScene treats as
		// the first tutorial level.
		return PlayerPrefs.GetInt("current_tutorial_level", 0);
	}

	public void Awake()
	{
		instance = this;
	}

	public void Start()
	{
		// Find script references
		config = GetComponent(typeof(Config)) as Config;
		pushNotificationManager = GameObject.FindObjectOfType(typeof(PushNotifications)) as PushNotifications;

		// Register event listeners
		EventManager.subscribe("economySettings", onSettingsReceived, this);
		EventManager.subscribe("resetApp", resetApp, this);
		EventManager.subscribe("upToDate", onUpToDate, this);
		// The cast picks the parameterless requestConnection overload over the JSONClass one.
		EventManager.subscribe("restartLoginPlease", (Action)requestConnection, this);
		EventManager.subscribe("levelLoadRequest", onLoadLevelRequest, this);
		EventManager.subscribe("levelLoadRequestFromJS", onLoadLevelRequestFromJS, this);
		EventManager.subscribe("webViewObjectInitialized", onWebviewInitialized, this);
		EventManager.subscribe("quitApplication", onApplicationQuit, this);
		EventManager.subscribe("webViewScreenChange", onWebViewScreenChange, this);
		// The cast picks the JSONNode overload of onWebViewPhaseChange over the string one.
		EventManager.subscribe("webViewPhaseChange", (Action<JSONNode>)onWebViewPhaseChange, this);
		EventManager.subscribe("sendFeedback", onSendFeedback, this);
		EventManager.subscribe("clearSuggestionCounters", onClearSuggestionCounters, this);
		// The "all" helpers read visibility at the moment they run, so the leaving event describes
		// the context shown before the switch and the entering event the one shown after it.
		EventManager.subscribe("beforeWebviewVisibilityChange", ()=>{sendLeavingStateEvent("all");}, this);
		EventManager.subscribe("afterWebviewVisibilityChange", ()=>{sendEnteringStateEvent("all");}, this);

		TextAsset localEconomySettingsAsset = (TextAsset)Resources.Load("localEconomySettings", typeof(TextAsset));
		Debug.Log("localEconomySettingsAsset.text = " + localEconomySettingsAsset.text);
		localEconomySettings = JSON.Parse(localEconomySettingsAsset.text).AsObject;
		// a hotfix for backwards-compability (item:arena_first was speced as range:arena_200 in initial content item version)
		JSONNode firstArenaContentItem = localEconomySettings["contentExposureItems"][0];
		// ReferenceEquals tests for an actual null reference instead of using the equality
		// operator that SimpleJSON nodes define.
		if(!object.ReferenceEquals(firstArenaContentItem, null) && firstArenaContentItem["id"].Value == "arena_200")
			localEconomySettings["contentExposureItems"][0]["isUnlocked"].AsBool = true;
		// Content items are handed over only after the unlock adjustment above, so ContentManager
		// sees the first arena as unlocked.
		ContentManager.setContentItems(localEconomySettings["contentExposureItems"].AsArray);

		// If the web view finished initializing before this subscription existed, its event was
		// missed, so the handler is called directly.
		if(WebViewObject.isInstanceInitialized()) onWebviewInitialized();
	}

	/// <summary>
	/// Without "myMoonsterAppearance" it writes default appearances for three players and goes to
	/// Customize. Otherwise the first unmet step wins, in this order: tutorial, Facebook connect,
	/// push permission, then login.
	/// </summary>
	public void loadFirstScene()
	{
		if(!PlayerPrefs.HasKey("myMoonsterAppearance")) {
			// if no appearance is defined, set some defaults
			PlayerPrefs.SetString("appearanceForUserPlayer1", @"{""primaryBodyColor"":""RGBA(255, 55, 59, 255)"",""secondaryBodyColor"":""RGBA(213, 25, 39, 255)"",""primaryTextureColor"":""RGBA(177, 77, 173, 255)"",""secondaryTextureColor"":""RGBA(117, 50, 172, 255)"",""textureName"":""texture_01_inca""}");
			PlayerPrefs.SetString("appearanceForUserPlayer2", @"{""primaryBodyColor"":""RGBA(255, 202, 0, 255)"",""secondaryBodyColor"":""RGBA(245, 174, 0, 255)"",""primaryTextureColor"":""RGBA(0, 191, 255, 255)"",""secondaryTextureColor"":""RGBA(0, 112, 146, 255)"",""textureName"":""texture_02_mistique""}");
			PlayerPrefs.SetString("appearanceForUserrival", @"{""primaryBodyColor"":""RGBA(255, 202, 0, 255)"",""secondaryBodyColor"":""RGBA(245, 174, 0, 255)"",""primaryTextureColor"":""RGBA(0, 191, 255, 255)"",""secondaryTextureColor"":""RGBA(0, 112, 146, 255)"",""textureName"":""texture_02_mistique""}");
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Customize"));
		} else {
			Debug.Log("myMoonsterAppearance has been set in previous run to " + PlayerPrefs.GetString("myMoonsterAppearance"));
			// The web view has initialized by now, so the stored appearance is sent at once.
			sendAppearanceToJS();

			var currentTutorialLevel = getCurrentTutorialLevel();
			Debug.Log("currentTutorialLevel = " + currentTutorialLevel);

			// For example, with last_tutorial_level 3, stored levels 0 to 3 start the tutorial and
			// 4 moves on to the later checks.
			if(currentTutorialLevel <= config.last_tutorial_level) {
				// start tutorial
				AnalyticsWrapper.startTimer("tutorialLevel");
				config.tutorial = true;
				EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
			} else if(!PlayerPrefs.HasKey("facebookConnected")) {
				// after tutorial, if fb connect has not happened go for that
				EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("FirstFacebookConnect"));
			} else if(!PlayerPrefs.HasKey("pushPermissionRequested")) {
				// if we have fb, check push permission
				EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("RequestPushPermission"));
			} else {
				// provided previous answer was yes, login to FB and proceed having done fb connect before

                previouslyFinishedActivationFlow = true;
				// A "facebookConnected" key holding any value other than "true" counts as connect
				// done without Facebook, so it connects without a token.
				if(PlayerPrefs.GetString("facebookConnected") == "true") {
					((FacebookConnector)GameObject.FindObjectOfType(typeof(FacebookConnector))).login();
				} else {
					requestConnection();
				}
				// Push registration is skipped once the "pushPermissionRejectedApp" key exists.
				if(!PlayerPrefs.HasKey("pushPermissionRejectedApp")) pushNotificationManager.register();
			}
		}
	}

	public void Update()
	{
		// Escape is also what Unity reports for the Android back button.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			backButtonPressed = true;
		}
		if(Input.GetKeyUp(KeyCode.Escape)) {
			backButtonPressed = false;
			// Releasing the key re-arms the back action for the next press.
			if(backActionActivated) backActionActivated = false;
		}

		if(backButtonPressed && !backActionActivated) {
			backActionActivated = true;
			// Before push permission has ever been requested, back opens the quit dialog;
			// afterwards other listeners handle it through the "hardBackButtonPressed" event.
			if(PlayerPrefs.HasKey("pushPermissionRequested")) {
				EventManager.trigger("hardBackButtonPressed");
			} else {
				showQuitConfirmation();
			}
		}
	}

	public void OnApplicationPause(bool isPaused)
	{
		// This restart applies only when the app goes to background during a login that has not
		// completed, on a launch that is not the first (hasEverLoggedIn is set), and outside
		// pass-and-play.
		if(isPaused && attemptingLogin && !upToDateOnce && PlayerPrefs.HasKey("hasEverLoggedIn")) {
			if(!config || !config.passAndPlay) {
				// Non first-time app start and background during async connect.
				// The app is probably block and waiting for connection.
				// Therefore, restart the app because the fbtoken has probably expired.
				Debug.LogWarning("Going to the background during non-first app startup, before connection completed. Restarting the app");
				attemptingLogin = false;
				restart();
			}
		}

		if(isPaused) {
			// Level-tracking keys are cleared while in background and "playing_level" is restored
			// on resume, so these keys describe only a run in the foreground.
			PlayerPrefs.DeleteKey("leaving_level");
			PlayerPrefs.DeleteKey("loading_level");
			PlayerPrefs.DeleteKey("playing_level");
			PlayerPrefs.Save();
			// The phase gains a ":background" suffix in whichever context is visible; "ready"
			// becomes "ready:background", and a null phase becomes ":background" through string
			// concatenation.
			setScreenPhase(getScreenPhase()+":background", "all");
		} else {
			PlayerPrefs.SetString("playing_level", Application.loadedLevelName);
			PlayerPrefs.Save();
			// Replace strips every ":background" in the phase, so a phase that was never suffixed
			// comes back unchanged, and one never set comes back empty.
			setScreenPhase((getScreenPhase() ?? String.Empty).Replace(":background", String.Empty), "all");
			// Before the web view has initialized, onWebviewInitialized sends the launch event.
			if(webViewInitialized) sendAppLaunchEvent();
		}
	}

	/// <summary>
	/// Unity calls this after a scene loads. The keys written by onLoadLevelRequest are cleared and
	/// the new scene is recorded as "playing_level".
	/// </summary>
	public void OnLevelWasLoaded()
	{
		PlayerPrefs.DeleteKey("leaving_level");
		PlayerPrefs.DeleteKey("loading_level");
		PlayerPrefs.SetString("playing_level", Application.loadedLevelName);
		PlayerPrefs.Save();
		if(webViewInitialized && !WebViewObject.isViewVisible()) {
			// The leaving event pairs lastLoadedScreen with the phase still current, then the
			// phase resets to "preReady" for the new scene. Nothing is sent while the web view
			// covers the scene.
			sendStateChangeEvent("leaving", lastLoadedScreen, getScreenPhase());
			currentScreenPhase = "preReady";
			sendStateChangeEvent("entering", getCurrentScreen(), getScreenPhase());
		}
	}

	/// <summary>
	/// Facebook users log in through FacebookConnector; everyone else sends a
	/// "connectWithoutFbToken" message to the web view.
	/// </summary>
	public static void requestConnection()
	{
		if(PlayerPrefs.GetString("facebookConnected") == "true") {
			((FacebookConnector)GameObject.FindObjectOfType(typeof(FacebookConnector))).login();
		} else {
			var messageObject = new JSONClass();
			messageObject["what"] = "connectWithoutFbToken";
			requestConnection(messageObject);
		}
	}

	public static void requestConnection(JSONClass messageObject)
	{
		messageObject["data"]["platform"] = "ANDROID";
		Debug.Log("sending to JS: " + messageObject["what"].Value);
		WebViewObject.send(messageObject);
		// Flagged after the send so OnApplicationPause can restart the app if it goes to
		// background before onUpToDate arrives.
		attemptingLogin = true;
		EventManager.trigger("loginAttempt");
	}

	public void resetApp()
	{
		// Only devices with a "superUser" key honour this; the wipe below deletes that key too, so
		// a second reset would be ignored.
		if(!PlayerPrefs.HasKey("superUser")) {
			Debug.Log("User is not super, ignoring resetApp signal from WebView");
			return;		
		}
		PlayerPrefs.DeleteAll();
		restart();
	}

	public void restart()
	{
		PlayerPrefs.DeleteKey("leaving_level");
		PlayerPrefs.DeleteKey("loading_level");
		PlayerPrefs.DeleteKey("playing_level");
		PlayerPrefs.Save();
		// The level-tracking keys are cleared and saved before the synchronous load of the
		// RestartApp scene.
		Application.LoadLevel("RestartApp");
	}

	public void onSettingsReceived(JSONNode messageObject)
	{
		var messageData = messageObject["data"].AsObject;
		config.economySettings = messageData;
		// The new settings are stored on config before applyOverrides runs and before other
		// listeners hear "gotSettingsFromServer".
		config.applyOverrides(config);
		EventManager.trigger("gotSettingsFromServer");

		// Navigation happens only in the Loader scene; in any other scene, new settings update
		// config without changing screens.
		if(Application.loadedLevelName == "Loader") {
			// we are at start up, not responding to a settings updat to JS
			if(messageData["showDailyReward"].AsBool) {
				Debug.Log("Loading daily reward scene");
				EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("DailyReward"));
			} else {
				goToSessionList();
			}
		}
	}

	public void onUpToDate()
	{
		// Cleared on every up-to-date message, but the first-time block below runs once per static
		// lifetime.
		attemptingLogin = false;
		if(!upToDateOnce) {
			// came up at least once, statistics should be updated fine
			PlayerPrefs.SetString("hasEverLoggedIn", "true");
			upToDateOnce = true;

			if(previouslyFinishedActivationFlow) {
				// Time.time counts seconds since the app started, so the reported startup time
				// covers the whole launch up to this point.
				AnalyticsWrapper.sendEvent("startup:loadingTime", JSON.Parse(
					"{\"sendToMixpanel\": true, \"sendToServer\": true, \"recurringEvent\": true, "+
					"\"startupTime\": "+Time.time+"}").AsObject);
			}
		}

		// If the session list is already showing, its phase moves to "ready"; otherwise
		// goToSessionList picks the phase when it is opened.
		if((GameObject.FindObjectOfType(typeof(WebViewObject)) as WebViewObject).isVisible) {
			AnalyticsWrapper.sendEvent("async:sessionList:ready", JSON.Parse(
				"{\"sendToMixpanel\": true, \"sendToServer\": true}").AsObject);
			onWebViewPhaseChange("ready");
		}
	}

	public void sendAppearanceToJS()
	{
		JSONClass messageObject = new JSONClass();
		messageObject["what"] = "moonsterAppearanceSelected";
		// Sends the stored appearance string, parsed as JSON, as the message data.
		messageObject["data"] = JSON.Parse(PlayerPrefs.GetString("myMoonsterAppearance"));
		WebViewObject.send(messageObject);
	}

	public void goToSessionList()
	{
		Debug.Log("goToSessionList");
		// The timer starts only while the "timer_firstSessionList" key is absent.
		if(!PlayerPrefs.HasKey("timer_firstSessionList")) {
			AnalyticsWrapper.startTimer("firstSessionList", true);
		}

		if(GameObject.FindObjectOfType(typeof(WebViewObject))) {
			// The web view is shown first, and its phase becomes "ready" if an up-to-date message
			// has already arrived, otherwise "preReady". Then the Comparison scene loads behind
			// it.
			WebViewObject.setViewVisibility(true);
			if(upToDateOnce) {
				AnalyticsWrapper.sendEvent("async:sessionList:ready", JSON.Parse(
					"{\"sendToMixpanel\": true, \"sendToServer\": true}").AsObject);
				onWebViewPhaseChange("ready");
			} else {
				onWebViewPhaseChange("preReady");
			}
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
		} else {
			// If no WebViewObject exists yet, the call is retried when the web view reports that
			// it has initialized.
			EventManager.subscribe("webViewObjectInitialized", () => { 
				goToSessionList();
			}, this);
		}
	}

	public void onLoadLevelRequestFromJS(JSONNode messageObject)
	{
		// The message's "data" field carries the level name, which SimpleJSON converts implicitly
		// to a string.
		onLoadLevelRequest(messageObject["data"]);
	}

	public void onLoadLevelRequest(string levelNameToLoad)
	{
		// Both keys are saved before the asynchronous load starts and cleared by OnLevelWasLoaded,
		// so they remain on disk only while a load is in progress.
		PlayerPrefs.SetString("leaving_level", Application.loadedLevelName);
		PlayerPrefs.SetString("loading_level", levelNameToLoad);
		PlayerPrefs.Save();
		// Captured before the load so it still names the old screen when OnLevelWasLoaded runs.
		lastLoadedScreen = getCurrentScreen();
		Application.LoadLevelAsync(levelNameToLoad);
	}

	public void onWebviewInitialized()
	{
		// Device details are sent as string values, with each number quoted.
		WebViewObject.send("userInfo",
			JSON.Parse("{" +
			"\"os\":\"" + SystemInfo.operatingSystem + "\"," +
			"\"systemMemorySize\":\"" + SystemInfo.systemMemorySize + "\"," +
			"\"graphicsMemorySize\":\"" + SystemInfo.graphicsMemorySize + "\"," +
			"\"processorCount\":\"" + SystemInfo.processorCount + "\"," +
			"\"processorType\":\"" + SystemInfo.processorType + "\"," +
			"\"graphicsShaderLevel\":\"" + SystemInfo.graphicsShaderLevel + "\"," +
			"\"deviceModel\":\"" + SystemInfo.deviceModel + "\""+
			"}"));

		// Set before loadFirstScene and the state events so later scene loads and resumes send
		// their events.
		webViewInitialized = true;
		AnalyticsWrapper.sendEvent("webViewInitialized", JSON.Parse(
			"{\"sendToMixpanel\": true, \"recurringEvent\": true}").AsObject);
		// The native phase starts as "loading" and its entering event is sent before the first
		// scene is chosen.
		currentScreenPhase = "loading";
		sendEnteringStateEvent("no");
		sendAppLaunchEvent();
		loadFirstScene();
	}

	/// <summary>
	/// Also runs on every resume once the web view is ready, so each return to foreground counts as
	/// another "appLaunch".
	/// </summary>
	public void sendAppLaunchEvent()
	{
		// Send app launch event
		if(!PlayerPrefs.HasKey("launchedBefore")) {
			PlayerPrefs.SetInt("launchedBefore", 1);
			AnalyticsWrapper.sendEvent("firstAppLaunch", JSON.Parse(
				"{\"sendToMixpanel\": true}").AsObject);
			AnalyticsWrapper.startTimer("firstAppLaunch", true);
		} else {
			// afterAsyncMove records only whether the "asyncTurnCompletedCounter" key exists, not
			// its value.
			if(PlayerPrefs.HasKey("asyncTurnCompletedCounter"))
				AnalyticsWrapper.sendEvent("appLaunch", JSON.Parse(
					"{\"afterAsyncMove\": true, \"sendToMixpanel\": true}").AsObject);
			else
				AnalyticsWrapper.sendEvent("appLaunch", JSON.Parse(
					"{\"afterAsyncMove\": false, \"sendToMixpanel\": true}").AsObject);
		}
	}

	public void showQuitConfirmation()
	{
		// The "confirmation" wait is raised while the dialog is open and cleared in the callback
		// for either button.
		TimeManager.setWaitingFor("confirmation", true);
		Debug.Log("Show quit confirmation");
		string[] buttons = new string[] {"Quit", "Cancel"};
		NativeDialogs.Instance.ShowMessageBox("", "Are you sure you want to quit?", buttons, false, 
			(string buttonName) => {
				TimeManager.setWaitingFor("confirmation", false);
				Debug.Log("pressed the " + buttonName + " button");
				// Only "Quit" exits, and the level-tracking keys are cleared and saved first;
				// "Cancel" just closes the dialog.
				if(buttonName == "Quit") {
					Debug.Log("Application.Quit()");
					AnalyticsWrapper.sendEvent("async:sessionList:quit", JSON.Parse(
						"{\"sendToServer\": true}").AsObject);
					PlayerPrefs.DeleteKey("leaving_level");
					PlayerPrefs.DeleteKey("loading_level");
					PlayerPrefs.DeleteKey("playing_level");
					PlayerPrefs.Save();
					Application.Quit();
				}
			});
	}

	public void onApplicationQuit()
	{
		// Quits only when the web view should be visible; in any other state the quit request is
		// ignored.
		if((GameObject.FindObjectOfType(typeof(WebViewObject)) as WebViewObject).shouldBeVisible) {
			AnalyticsWrapper.sendEvent("async:sessionList:quit", JSON.Parse(
				"{\"sendToServer\": true}").AsObject);
			Debug.Log("Quiting Application");
			PlayerPrefs.DeleteKey("leaving_level");
			PlayerPrefs.DeleteKey("loading_level");
			PlayerPrefs.DeleteKey("playing_level");
			PlayerPrefs.Save();
			Application.Quit();
		}
	}

	public void onWebViewScreenChange(JSONNode message)
	{
		// Repeated reports of the same screen are ignored. Otherwise the leaving event carries the
		// old name and the entering event the new one, and both are sent only while the web view
		// is visible.
		if(message["data"].Value != currentWebViewScreenName) {
			sendLeavingStateEvent("yes");
			currentWebViewScreenName = message["data"].Value;
			sendEnteringStateEvent("yes");
		}
	}

	public void onWebViewPhaseChange(JSONNode message)
	{
		onWebViewPhaseChange(message["data"].Value);
	}

	public void onWebViewPhaseChange(string phaseName)
	{
		// Skipping an unchanged phase avoids a pair of leaving and entering events for the same
		// state.
		if(phaseName != currentWebViewPhase) {
			setScreenPhase(phaseName, "yes");
		}
	}

	public void onSendFeedback(JSONNode message)
	{
		// The user id is inserted into the URL without encoding, next to the device model.
		var userId = message["data"]["userId"].Value;
		var mailto = "feedback@loonies.example";
		var subject = "Feedback%20on%20Loonies";
		// %0D%0A is an encoded line break, so the body begins with blank lines and a separator
		// above the user id and device model.
		var body = "%0D%0A%0D%0A%0D%0A-------------------------------------" +
			"%0D%0ALoonies%20user%20ID%3A%20"+userId+
			", device%3A%20"+SystemInfo.deviceModel;
		Application.OpenURL("mailto:"+mailto+"?subject="+subject+"&body="+body);
	}

	public void onClearSuggestionCounters()
	{
		// Removes the three suggestion counters without calling PlayerPrefs.Save.
		PlayerPrefs.DeleteKey("Suggestion_NewGameFriendCount");
		PlayerPrefs.DeleteKey("Suggestion_NewGameRandomCount");
		PlayerPrefs.DeleteKey("Suggestion_InviteCount");
	}
}
