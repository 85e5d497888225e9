/*
 * Boots the app as the host does and checks which scene comes first, which PlayerPrefs are
 * written, and which messages pass to and from the page. returningPlayer seeds the keys a player
 * has after onboarding, and single tests change individual keys to steer the first scene. Page
 * messages are JSON objects keyed by "what", delivered through play.page, and outgoing messages
 * are read back from play.sent by topic. pressEscape presses and releases Escape over two frames,
 * as the back-key tests need.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J1, J2, J3, J21, J22, J24: the app started as the host starts it.
public class StartTests {
	/// <summary>
	/// Stored under myMoonsterAppearance, where the app reads the player's saved look.
	/// </summary>
	const string appearance = "{\"primaryBodyColor\":\"RGBA(255, 55, 59, 255)\",\"secondaryBodyColor\":\"RGBA(213, 25, 39, 255)\",\"primaryTextureColor\":\"RGBA(177, 77, 173, 255)\",\"secondaryTextureColor\":\"RGBA(117, 50, 172, 255)\",\"textureName\":\"texture_01_inca\"}";

	/// <summary>
	/// With these four keys the start reaches no onboarding scene and stays on Loader, as the last
	/// case of savedProgressChoosesTheFirstScene shows.
	/// </summary>
	static void returningPlayer() {
		PlayerPrefs.SetString("myMoonsterAppearance", appearance);
		PlayerPrefs.SetInt("current_tutorial_level", 3);
		PlayerPrefs.SetString("facebookConnected", "true");
		PlayerPrefs.SetString("pushPermissionRequested", "true");
	}

	/// <summary>
	/// With no saved keys at all the player is sent to Customize, and playing_level records that
	/// scene.
	/// </summary>
	[Fact]
	public void newPlayerIsSentToCustomize() {
		using (Play play = new Play()) {
			play.boot();
			Engine.frame();
			Assert.NotNull(Object.FindObjectOfType(typeof(Config)));
			Assert.NotNull(Object.FindObjectOfType(typeof(NativeDialogs)));
			Assert.Single(play.sent("userInfo"));
			Assert.Contains(play.sent("analyticsEvent"), js => js.Contains("\"enteringState\"") && js.Contains("\"screenName\":\"Loader\""));
			Assert.Equal(new[] { "Loader", "Customize" }, play.levels);
			Assert.Equal("Customize", PlayerPrefs.GetString("playing_level"));
		}
	}

	/// <summary>
	/// A playing_level key left over from an earlier run is reported both as an error and as a log
	/// line that names the level.
	/// </summary>
	[Fact]
	public void levelKeysLeftByTheLastRunAreReportedAsACrash() {
		using (Play play = new Play()) {
			PlayerPrefs.SetString("playing_level", "Level3");
			play.boot();
			Assert.Contains("There was an assumed crash, playing level = Level3", play.errors);
			Assert.Contains(play.logs, line => line.Contains("assumedCrash:levelPlaying:Level3"));
		}
	}

	/// <summary>
	/// Tutorial level 0 leads to Comparison with Config.tutorial on. Level 3 leads to
	/// FirstFacebookConnect, then to RequestPushPermission once Facebook is connected, and to no
	/// second scene once push has been asked.
	/// </summary>
	[Theory]
	[InlineData(0, false, false, "Comparison")]
	[InlineData(3, false, false, "FirstFacebookConnect")]
	[InlineData(3, true, false, "RequestPushPermission")]
	[InlineData(3, true, true, null)]
	public void savedProgressChoosesTheFirstScene(int tutorialLevel, bool facebook, bool push, string level) {
		using (Play play = new Play()) {
			PlayerPrefs.SetString("myMoonsterAppearance", appearance);
			PlayerPrefs.SetInt("current_tutorial_level", tutorialLevel);
			if (facebook) PlayerPrefs.SetString("facebookConnected", "true");
			if (push) PlayerPrefs.SetString("pushPermissionRequested", "true");
			play.boot();
			Engine.frames(3);
			Assert.Equal(level == null ? new[] { "Loader" } : new[] { "Loader", level }, play.levels);
			Assert.Equal(tutorialLevel == 0, ((Config)Object.FindObjectOfType(typeof(Config))).tutorial);
			// Logged in: the credentials go to the page.
			Assert.Equal(level == null ? 1 : 0, play.sent("fbLoginSuccess").Count);
			Assert.Single(play.sent("moonsterAppearanceSelected"));
		}
	}

	[Fact]
	public void aReturningPlayerWithoutAFacebookTokenConnectsWithoutIt() {
		using (Play play = new Play()) {
			returningPlayer();
			// Overrides the connected flag set by returningPlayer, so the app connects with
			// connectWithoutFbToken and sends no fbLoginSuccess.
			PlayerPrefs.SetString("facebookConnected", "false");
			play.boot();
			Engine.frames(3);
			Assert.Single(play.sent("connectWithoutFbToken"));
			Assert.Empty(play.sent("fbLoginSuccess"));
		}
	}

	[Fact]
	public void aResumeBeforeThePageIsReadyThrowsNothingAndLeavesTheLaunchEventToIt() {
		using (Play play = new Play()) {
			// The Loader scene as Play.boot() builds it, without the page's message.
			Engine.levelLoading += level => {
				Play.add<Loader>("Loader");
				Play.add<tk2dSprite>("Background");
				Play.add<tk2dSprite>("Pattern");
			};
			Application.LoadLevel("Loader");
			Engine.frames(3);
			// The resume happens before webViewObjectInitialized, the case under test.
			Engine.pause(false);
			play.page("{\"what\":\"webViewObjectInitialized\"}");
			Assert.DoesNotContain(play.errors, e => e.Contains("Exception"));
			// Assert.Single with a filter needs exactly one firstAppLaunch event, so the launch
			// event is sent once and not once per resume.
			Assert.Single(play.sent("analyticsEvent"), js => js.Contains("\"eventName\":\"firstAppLaunch\""));
		}
	}

	[Fact]
	public void pageMessagesBecomeTopicsAndScreenEvents() {
		using (Play play = new Play()) {
			play.boot();
			play.page("{\"what\":\"getPlayerPref\",\"data\":{\"key\":\"launchedBefore\",\"type\":\"int\"}}");
			// The reply topic is onGetPlayerPref followed by the key, and it carries the stored
			// value 1.
			Assert.Contains("{\"what\":\"onGetPlayerPreflaunchedBefore\",\"data\":1}", play.sent("onGetPlayerPreflaunchedBefore")[0]);

			string got = null;
			EventManager.subscribe("pageSays", (System.Action<string>)(word => got = word), new object());
			// emulateUnityTrigger passes the page's args to local EventManager subscribers of the
			// topic.
			play.page("{\"what\":\"emulateUnityTrigger\",\"data\":{\"topic\":\"pageSays\",\"args\":[\"hello\"]}}");
			Assert.Equal("hello", got);

			// Once the page subscribes to currencyBalanceUpdated, the balance change that follows
			// is forwarded to it exactly once.
			play.page("{\"what\":\"subscribe\",\"data\":{\"topic\":\"currencyBalanceUpdated\"}}");
			play.page("{\"what\":\"currentBalance\",\"data\":1234}");
			Assert.Equal(1234, CurrencyManager.getCurrentBalance());
			Assert.Single(play.sent("currencyBalanceUpdated"));

			play.page("{\"what\":\"setVisiblity\",\"data\":true}");
			Assert.True(WebViewObject.isViewVisible());
			// A screen change followed by a phase change logs leaving sessionList with an empty
			// phase, then entering it with phase ready.
			play.page("{\"what\":\"webViewScreenChange\",\"data\":\"sessionList\"}");
			play.page("{\"what\":\"webViewPhaseChange\",\"data\":\"ready\"}");
			Assert.Contains(play.sent("analyticsEvent"), js => js.Contains("\"leavingState\"") && js.Contains("\"screenName\":\"sessionList\",\"screenPhase\":\"\""));
			Assert.Contains(play.sent("analyticsEvent"), js => js.Contains("\"enteringState\"") && js.Contains("\"screenName\":\"sessionList\",\"screenPhase\":\"ready\""));
		}
	}

	[Fact]
	public void aSubscribedTopicsFloatReachesThePageWholeUnderACommaDecimalCulture() {
		// The culture is saved before the harness starts so it can be restored afterwards.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		using (Play play = new Play()) {
			play.boot();
			play.page("{\"what\":\"subscribe\",\"data\":{\"topic\":\"setHudOpacity\"}}");
			// German formatting writes 0.5 as 0,5, so the check below proves the value is
			// serialized with a culture-independent format.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try {
				EventManager.trigger("setHudOpacity", 0.5f);
			} finally {
				// Restored in finally so a throwing trigger cannot leave later tests under the
				// German culture.
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			Assert.Contains("{\"what\":\"setHudOpacity\",\"data\":[0.5]}", play.sent("setHudOpacity")[0]);
		}
	}

	[Theory]
	[InlineData(false, "Comparison")]
	[InlineData(true, "DailyReward")]
	public void serverSettingsOverrideConfigAndRouteFromLoader(bool dailyReward, string level) {
		using (Play play = new Play()) {
			returningPlayer();
			play.boot();
			bool got = false;
			EventManager.subscribe("gotSettingsFromServer", (System.Action)(() => got = true), new object());
			// Drops the resource's first character so its remaining text continues the object
			// after the comma.
			string settings = ((TextAsset)Resources.Load("localEconomySettings")).text.Substring(1);
			play.page("{\"what\":\"economySettings\",\"data\":{\"showDailyReward\":" + dailyReward.ToString().ToLower() + ",\"Config\":{\"pullsPerTurn\":4},\"NetworkManager\":{\"delayBeforeNoNetwork\":5}," + settings + "}");
			Config config = (Config)Object.FindObjectOfType(typeof(Config));
			Assert.True(got);
			Assert.Equal(4, config.pullsPerTurn);
			Assert.Equal(5, config.GetComponent<NetworkManager>().delayBeforeNoNetwork);
			Assert.Equal(!dailyReward, WebViewObject.isViewVisible());
			Assert.Equal(new[] { "Loader", level }, play.levels);
		}
	}

	/// <summary>
	/// connectionLost shows ReconnectPopup and hides the page. After a pause and resume,
	/// NoNetworkPopup is absent at 10 seconds and present by 16. upToDate removes both popups and
	/// shows the page again.
	/// </summary>
	[Fact]
	public void lostConnectionFreezesUntilUpToDate() {
		using (Play play = new Play()) {
			returningPlayer();
			play.boot();
			play.page("{\"what\":\"setVisiblity\",\"data\":true}");
			play.page("{\"what\":\"connectionLost\"}");
			Assert.NotNull(GameObject.Find("ReconnectPopup(Clone)"));
			Assert.False(((WebViewObject)Object.FindObjectOfType(typeof(WebViewObject))).isVisible);

			Engine.pause(true);
			Engine.pause(false);
			Engine.run(10);
			Assert.Null(GameObject.Find("NoNetworkPopup(Clone)"));
			Engine.run(6);
			Assert.NotNull(GameObject.Find("NoNetworkPopup(Clone)"));

			play.page("{\"what\":\"upToDate\"}");
			Assert.Null(GameObject.Find("ReconnectPopup(Clone)"));
			Assert.Null(GameObject.Find("NoNetworkPopup(Clone)"));
			Assert.True(((WebViewObject)Object.FindObjectOfType(typeof(WebViewObject))).isVisible);
		}
	}

	/// <summary>
	/// Without onboarding keys, Escape opens a native quit dialog. Cancel keeps the app running,
	/// while Quit requests quitting and deletes playing_level, the key a later start reports as a
	/// crash.
	/// </summary>
	[Fact]
	public void backKeyAsksToQuitDuringOnboarding() {
		using (Play play = new Play()) {
			play.boot();
			pressEscape();
			Assert.True(NativeDialogs.Instance.isOpen);
			NativeDialogs.Instance.answer("Cancel");
			Engine.frame();
			Assert.False(Engine.quitRequested);
			pressEscape();
			NativeDialogs.Instance.answer("Quit");
			Assert.True(Engine.quitRequested);
			Assert.False(PlayerPrefs.HasKey("playing_level"));
		}
	}

	/// <summary>
	/// After onboarding, Escape is published as hardBackButtonPressed and opens no dialog. A
	/// resetApp from a super user clears the saved keys and restarts through RestartApp, leaving a
	/// single Config.
	/// </summary>
	[Fact]
	public void afterOnboardingBackKeyGoesToListenersAndTheSuperUserCanReset() {
		using (Play play = new Play()) {
			returningPlayer();
			play.boot();
			int backs = 0;
			EventManager.subscribe("hardBackButtonPressed", (System.Action)(() => backs++), new object());
			pressEscape();
			Assert.Equal(1, backs);
			Assert.False(NativeDialogs.Instance.isOpen);

			PlayerPrefs.SetInt("superUser", 1);
			play.page("{\"what\":\"resetApp\"}");
			Engine.frames(3);
			Assert.False(PlayerPrefs.HasKey("myMoonsterAppearance"));
			Assert.Equal(new[] { "Loader", "RestartApp", "Loader" }, play.levels);
			// Exactly one Config must remain after the restart passes through Loader a second
			// time.
			Assert.Single(Object.FindObjectsOfType(typeof(Config)));
		}
	}

	/// <summary>
	/// quitApplication is ignored while the page is hidden and only acts after setVisiblity shows
	/// it.
	/// </summary>
	[Fact]
	public void pageQuitsOnlyWhileItIsShown() {
		using (Play play = new Play()) {
			returningPlayer();
			play.boot();
			play.page("{\"what\":\"quitApplication\"}");
			Assert.False(Engine.quitRequested);
			play.page("{\"what\":\"setVisiblity\",\"data\":true}");
			play.page("{\"what\":\"quitApplication\"}");
			Assert.True(Engine.quitRequested);
		}
	}

	/// <summary>
	/// sendFeedback opens exactly one mailto link whose URL-encoded subject carries the user ID and
	/// the device model.
	/// </summary>
	[Fact]
	public void feedbackOpensAMailWithTheUserAndDevice() {
		using (Play play = new Play()) {
			play.boot();
			play.page("{\"what\":\"sendFeedback\",\"data\":{\"userId\":\"u-42\"}}");
			Assert.Single(play.urls);
			Assert.StartsWith("mailto:feedback@loonies.example?subject=", play.urls[0]);
			Assert.Contains("user%20ID%3A%20u-42, device%3A%20" + SystemInfo.deviceModel, play.urls[0]);
		}
	}

	/// <summary>
	/// Holds Escape for one frame and releases it on the next, so the key is seen going down once.
	/// </summary>
	static void pressEscape() {
		Engine.setKey(KeyCode.Escape, true);
		Engine.frame();
		Engine.setKey(KeyCode.Escape, false);
		Engine.frame();
	}
}
