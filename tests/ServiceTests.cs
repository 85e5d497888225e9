/*
 * Tests the services around the game: Facebook login and friends, sharing, push permission, ads,
 * analytics, error reporting, the connection watchdog, the Config inspector, buttons, a draggable
 * knob and purchases. start seeds a player past the tutorial, registers the scene builder, boots,
 * runs three frames and returns the Config. settings resends the bundled economy settings with
 * extra keys spliced in. Tests inject page messages with play.page and then check what Play
 * recorded: sent messages, logs, loaded levels and errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J16, J17, J18, J19, J20, J25: the services around the game, through the stand-ins in stubs/.
public class ServiceTests {
	/// <summary>
	/// The saved appearance that start writes, so boot skips customization.
	/// </summary>
	const string appearance = "{\"primaryBodyColor\":\"RGBA(255, 55, 59, 255)\",\"secondaryBodyColor\":\"RGBA(213, 25, 39, 255)\",\"primaryTextureColor\":\"RGBA(177, 77, 173, 255)\",\"secondaryTextureColor\":\"RGBA(117, 50, 172, 255)\",\"textureName\":\"texture_01_inca\"}";

	static void button(string name, string eventName) {
		// Play.add makes a named object with a UI item; the button component and its eventName go
		// on top.
		Play.add<tk2dUIItem>(name).gameObject.AddComponent<FenralinButton>().eventName = eventName;
	}

	static void click(string name) {
		Assert.True(GameObject.Find(name).GetComponent<tk2dUIItem>().simulateClick());
		// Four frames after the click let any level load or popup it starts finish before the
		// asserts.
		Engine.frames(4);
	}

	// The scenes these jobs open, with the objects their code looks up.
	static void scenes(string level) {
		// Builds only the FirstFacebookConnect and RequestPushPermission scenes; other levels load
		// empty.
		if (level == "FirstFacebookConnect") {
			button("SkipButton", "skipFacebookButton");
			Play.add<tk2dUIItem>("FBConnectButton").gameObject.AddComponent<FBConnectButton>();
			Play.add<FacebookConnectScreen>("FacebookConnectScreen");
			Play.add<FBFailurePopup>("FBFailurePopup");
		} else if (level == "RequestPushPermission") {
			button("ContinueButton", "pushNotificationUserAllow");
			button("AllowButton", "pushNotificationUserAllow");
			button("RejectButton", "pushNotificationUserReject");
			Play.add<tk2dSprite>("Sign");
			GameObject moonster = Play.add<tk2dSprite>("Moonster").gameObject;
			// Texture and Face are parented under Moonster before MoonsterAppearance is added.
			foreach (string part in new[] { "Texture", "Face" }) Play.add<tk2dSprite>(part).transform.parent = moonster.transform;
			moonster.AddComponent<MoonsterAppearance>();
			Play.add<RequestPushPermissionScreen>("RequestPushPermissionScreen");
		}
	}

	// A player past the tutorial; facebook and push say whether those steps were done before.
	static Config start(Play play, bool facebook, bool push) {
		PlayerPrefs.SetString("myMoonsterAppearance", appearance);
		PlayerPrefs.SetInt("current_tutorial_level", 3);
		// A flag that is left unset leaves that onboarding step ahead. With both false, boot ends
		// on FirstFacebookConnect.
		if (facebook) PlayerPrefs.SetString("facebookConnected", "true");
		if (push) PlayerPrefs.SetString("pushPermissionRequested", "true");
		Engine.levelLoading += scenes;
		play.boot();
		Engine.frames(3);
		return (Config)Object.FindObjectOfType(typeof(Config));
	}

	// The server's settings: the local ones with the given keys added or replaced.
	static void settings(Play play, string extra) {
		// Trailing whitespace and closing braces are stripped, so the extra keys land inside the
		// settings object. The two appended braces close the settings and the message. For
		// example, extra "\"inviteReward\":50" ends the text with ",\"inviteReward\":50}}".
		play.page("{\"what\":\"economySettings\",\"data\":" + ((TextAsset)Resources.Load("localEconomySettings")).text.TrimEnd().TrimEnd('}') + (extra == "" ? "" : "," + extra) + "}}");
	}

	// The event names sent to the page as analyticsEvent.
	static string[] events(Play play) {
		// Each message's name is the text between "eventName":" and the next quote.
		return play.sent("analyticsEvent").Select(js => js.Split("\"eventName\":\"")[1].Split('"')[0]).ToArray();
	}

	[Fact]
	public void facebookConnectLogsInAndSendsTheCredentials() {
		using (Play play = new Play()) {
			start(play, false, false);
			Assert.Equal("FirstFacebookConnect", play.levels.Last());
			click("FBConnectButton");
			Assert.Equal("RequestPushPermission", play.levels.Last());
			Assert.Equal("true", PlayerPrefs.GetString("facebookConnected"));
			// Assert.Single requires exactly one fbLoginSuccess and returns it for the content
			// check.
			Assert.Contains("\"data\":{\"fbToken\":\"standin-facebook-access-token\",\"fbUserId\":\"100000000000099\"", Assert.Single(play.sent("fbLoginSuccess")));
			Assert.Empty(play.errors);
		}
	}

	[Theory]
	[InlineData("FBConnectButton", true)]
	[InlineData("SkipButton", false)]
	public void aFailedLoginShowsThePopupAndASkipGoesOnWithoutFacebook(string button, bool fails) {
		using (Play play = new Play()) {
			start(play, false, false);
			// The flag makes the next Facebook login fail, or succeed when false.
			FacebookAndroid.nextLoginFails = fails;
			click(button);
			// The popup is found by the name its prefab gets when instantiated.
			Assert.Equal(fails, GameObject.Find("FacebookErrorPopup(Clone)") != null);
			Assert.Equal(fails ? "FirstFacebookConnect" : "RequestPushPermission", play.levels.Last());
			// A failed login leaves facebookConnected unset, so it reads as empty. A skip saves
			// "false" and sends connectWithoutFbToken once.
			Assert.Equal(fails ? "" : "false", PlayerPrefs.GetString("facebookConnected"));
			Assert.Equal(fails ? 0 : 1, play.sent("connectWithoutFbToken").Count);
			Assert.Empty(play.sent("fbLoginSuccess"));
			// The skip case ends here; only the failed login goes on to retry.
			if (!fails) return;
			// Closing the popup enables the connect button again, and a second try logs in.
			click("CloseButton");
			Assert.Null(GameObject.Find("FacebookErrorPopup(Clone)"));
			click("FBConnectButton");
			Assert.Single(play.sent("fbLoginSuccess"));
			Assert.Equal("RequestPushPermission", play.levels.Last());
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void friendsInvitesWithTheirRewardAndUserNames() {
		using (Play play = new Play()) {
			Config config = start(play, true, true);
			settings(play, "\"inviteReward\":50");
			play.page("{\"what\":\"currentBalance\",\"data\":1000}");
			// Two friend ids; isFriend then answers true only for ids in this list.
			play.page("{\"what\":\"friendList\",\"data\":[\"42\",\"57\"]}");
			FacebookConnector facebook = config.GetComponent<FacebookConnector>();
			Assert.True(facebook.isFriend("57"));
			Assert.False(facebook.isFriend("58"));

			// The dialog answer names both friends as recipients. At 50 coins each, the balance
			// goes from 1000 to 1100, and one viralInvitations relay lists both ids.
			FacebookAndroid.nextDialogUrl = "request=1&to%5B0%5D=42&to%5B1%5D=57";
			play.page("{\"what\":\"inviteFriend\"}");
			Engine.frame();
			Assert.Equal(1100, CurrencyManager.getCurrentBalance());
			Assert.Contains("{\"what\":\"viralInvitations\",\"inviteeIds\":[\"42\",\"57\"]}", Assert.Single(play.sent("relayToServer")));

			UserData user = facebook.getUserDataById("42");
			// A second lookup after a frame returns the same cached UserData object.
			Engine.frame();
			Assert.Same(user, facebook.getUserDataById("42"));
			// No network here: the name falls back to "Unknown" and the picture fails.
			Assert.Equal("Unknown", user.firstName);
			// Exactly one error, for the failed picture of user 42.
			Assert.Equal(new[] { "Error getting image for user 42: no network: https://graph.facebook.com/42/picture?width=160&height=160" }, play.errors);
		}
	}

	[Fact]
	public void aWinIsSharedAndAPostPaysTheReward() {
		using (Play play = new Play()) {
			Config config = start(play, true, true);
			// The template's placeholders are filled from the session. With winnerPlayerNumber 1
			// and moonsterScores {40, 60}, myGems is 60 and opponentGems 40, which gives the
			// caption "60 to 40 gems".
			settings(play, "\"viralLink\":\"https://loonies.example/play\",\"shareData\":{\"winner\":{\"NA\":{\"NA\":{\"title\":\"<myName> beat <opponentName> <myWins>-<opponentWins>\",\"caption\":\"<myGems> to <opponentGems> gems\"}}}}");
			play.page("{\"what\":\"currentBalance\",\"data\":1000}");
			play.page("{\"what\":\"friendList\",\"data\":[\"42\"]}");
			// The session as ReplayManager holds it after the page's sessionState (J5).
			ReplayManager replay = ((GameObject)Object.Instantiate(Resources.Load("GameHistory"))).GetComponent<ReplayManager>();
			replay.participantsListJson = SimpleJSON.JSON.Parse("[{\"userId\":\"42\",\"playerNumber\":0,\"matchScore\":2},{\"userId\":\"100000000000099\",\"playerNumber\":1,\"matchScore\":3}]").AsArray;
			replay.createCurrentState();
			replay.currentState.moonsterScores = new[] { 40, 60 };
			// Requests the user data of both participants before the share, so their names are
			// ready.
			foreach (SimpleJSON.JSONNode user in replay.participantsListJson) config.GetComponent<FacebookConnector>().getUserDataById(user["userId"]);
			// The spinner and share camera objects exist before ShareWin is triggered.
			new GameObject("ShareSpinner");
			Play.add<ShareHelper>("ShareCamera");
			Engine.frame();
			// The win sequence names the winner, the accepted suggestion its reward.
			config.winnerPlayerNumber = 1;
			config.pendingReward = 300;
			// The next share reports a post, which pays the 300 pending coins: 1000 becomes 1300,
			// and pendingReward goes back to 0.
			FacebookAndroid.nextSharePosts = true;
			EventManager.trigger("ShareWin");
			Engine.frames(3);
			Assert.Contains("shareParams = link: https://loonies.example/play; name: Unknown beat Unknown 4-2; caption: 60 to 40 gems; picture: https://screenshots.example/winner_NA_NA.png; friends: 42;", play.logs);
			Assert.Contains("async:uninitialized::winShare:post", events(play));
			Assert.Equal(1300, CurrencyManager.getCurrentBalance());
			Assert.Equal(0, config.pendingReward);
			// The only errors allowed are the failed profile pictures.
			Assert.All(play.errors, e => Assert.StartsWith("Error getting image for user", e));
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void pushPermissionAllowedRegistersAndSendsTheTokenOrIsRejected(bool allow) {
		using (Play play = new Play()) {
			if (allow) {
				start(play, true, false);
				// On a first push request, Continue allows notifications, registers and moves on
				// to Comparison.
				click("ContinueButton");
			} else {
				// Asked again after an earlier reject, the player presses back.
				PlayerPrefs.SetString("pushPermissionRejectedApp", "true");
				start(play, true, true);
				// Requests RequestPushPermission again directly, since the request flag set before
				// boot would otherwise skip it.
				EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("RequestPushPermission"));
				Engine.frames(2);
				// Escape is held for one frame and released on the next, like a back press.
				Engine.setKey(KeyCode.Escape, true);
				Engine.frame();
				Engine.setKey(KeyCode.Escape, false);
				Engine.frame();
			}
			// When rejected, no further level is loaded.
			Assert.Equal(allow ? new[] { "Loader", "RequestPushPermission", "Comparison" } : new[] { "Loader", "RequestPushPermission" }, play.levels);
			Assert.Equal(allow ? 1 : 0, play.sent("pushTokenSuccess").Count(js => js.Contains("\"data\":{\"pushToken\":\"standin-gcm-registration-id\",\"os\":\"android\"}")));
			Assert.Equal(allow, WebViewObject.isViewVisible());
			Assert.Equal(allow ? 0 : 1, play.sent("deselectSession").Count);
			Assert.Equal(allow ? "" : "true", PlayerPrefs.GetString("pushPermissionRejectedApp"));
			Assert.Equal("true", PlayerPrefs.GetString("pushPermissionRequested"));
			Assert.Empty(play.errors);
		}
	}

	[Theory]
	[InlineData("paying", 0)]
	[InlineData("returning", 1)]
	public void afterATurnTheComparisonScreenAsksForAnAdByTheProfileType(string profile, int ads) {
		using (Play play = new Play()) {
			Comparison.start(play);
			UserProfileManager.setUserProfileType(profile);
			int asked = 0;
			// Counts showFullScreenAd triggers; the new object() is only a subscriber key.
			EventManager.subscribe("showFullScreenAd", (System.Action)(() => asked++), new object());
			// A session with one earlier state and a final state, so the comparison screen has a
			// turn to show.
			play.page(Comparison.session(Comparison.history(Comparison.state(0, 0, 1, 1)) + ",\"finalState\":" + Comparison.state(0, 6, 0, 1)));
			Engine.run(4);
			// Leaving through the back button is what asks for an ad: none for the paying profile,
			// one for the returning profile.
			Assert.True(Object.FindObjectOfType<BackButton>().GetComponent<tk2dUIItem>().simulateClick());
			Engine.run(1);
			Assert.Equal(ads, asked);
			Assert.Single(play.sent("deselectSession"));
		}
	}

	[Fact]
	public void anInterstitialAdIsShownByTheFirstProvider() {
		using (Play play = new Play()) {
			AdsManager ads = start(play, true, true).GetComponent<AdsManager>();
			// RevMob is first by priority, so a plain display and close is recorded under RevMob.
			settings(play, "\"adsProvidersByPriority\":[\"RevMob\",\"ChartBoost\"]");
			EventManager.trigger("showFullScreenAd");
			// The ad network answers through the delegate methods, as its plug-in would.
			Engine.send(ads, "AdDisplayed", "fullscreen");
			Assert.True(ads.adDisplayed);
			Engine.send(ads, "UserClosedTheAd", "fullscreen");
			Assert.False(ads.adShowing);
			// Keeps only ad events: displayed, then closed.
			Assert.Equal(new[] { "async:<sessionType>:ad:displayed", "async:<sessionType>:ad:closed" }, events(play).Where(e => e.Contains(":ad:")));
			Assert.Contains("GA design event: ads:displayByProvider:RevMob:finish:userIgnored", play.logs);
			Assert.Empty(play.errors);
		}
	}

	/// <summary>
	/// A RevMob finish falls back to ChartBoost and ends as userClicked. A RevMob load failure ends
	/// as noShow. A displayed ad still showing after 14.9 seconds is ended within the next 0.2,
	/// also as noShow.
	/// </summary>
	[Theory]
	[InlineData("AdDidFail didFinishInterstitialEvent", 0, "ads:displayByProvider:ChartBoost:finish:userClicked")]
	[InlineData("AdDidFail didFailToLoadInterstitialEvent", 0, "ads:display:noShow")]
	[InlineData("AdDisplayed", 14.9f, "ads:display:noShow")]
	public void aFailedAdFallsBackToTheNextProviderAndTimesOut(string answers, float wait, string end) {
		using (Play play = new Play()) {
			AdsManager ads = start(play, true, true).GetComponent<AdsManager>();
			settings(play, "\"adsProvidersByPriority\":[\"RevMob\",\"ChartBoost\"]");
			EventManager.trigger("showFullScreenAd");
			// Each space-separated answer is sent to the manager as a delegate call with "click"
			// as its argument.
			foreach (string answer in answers.Split(' ')) Engine.send(ads, answer, "click");
			Engine.run(wait);
			// Only the timeout case is still showing after the wait; in the others the ad ended at
			// once.
			Assert.Equal(wait > 0, ads.adShowing);
			Engine.run(0.2f);
			Assert.False(ads.adShowing);
			Assert.Contains("GA design event: " + end, play.logs);
		}
	}

	[Theory]
	[InlineData(true, "async:uninitialized:sessionList:tap:source:unknown:female:over21:en_US")]
	[InlineData(false, "async:uninitialized:sessionList:tap:source:unknown:viral:<gender>:<age>:<locale>")]
	public void pageAnalyticsEventsAreFilledTimedAndRelayed(bool facebook, string name) {
		using (Play play = new Play()) {
			// Without Facebook, facebookConnected is saved as "false" before boot.
			if (!facebook) PlayerPrefs.SetString("facebookConnected", "false");
			start(play, facebook, true);
			settings(play, "");
			// A viral first login puts "viral" into the event name. The Facebook profile fields
			// stay as unfilled placeholders.
			if (!facebook) play.page("{\"what\":\"firstLogin\",\"virallyAcquired\":true}");
			Object.Instantiate(Resources.Load("GameHistory"));
			// The screen change supplies the sessionList part of the name.
			play.page("{\"what\":\"webViewScreenChange\",\"data\":\"sessionList\"}");
			play.page("{\"what\":\"analyticsEvent\",\"data\":{\"category\":\"Design\",\"eventName\":\"<levelPrefix>:tap:<source>:<gender>:<age>:<locale>\",\"options\":{\"sendToServer\":true,\"timer\":\"firstSessionList\"}}}");
			string sent = play.sent("analyticsEvent").Last();
			Assert.Contains("{\"eventName\":\"" + name + "\",\"eventData\":{\"sendToServer\":true,\"timer\":\"firstSessionList\",\"value\":", sent);
			// The timer's value is parsed with the invariant culture, so a comma-decimal culture
			// cannot break the read. It must be positive.
			float value = float.Parse(sent.Split("\"value\":")[1].Split('}')[0], System.Globalization.CultureInfo.InvariantCulture);
			Assert.True(value > 0);
			Assert.Contains(play.logs, l => l.StartsWith("GA design event: " + name + " = "));
		}
	}

	[Fact]
	public void loggedErrorsAreReportedToThePageThrottled() {
		using (Play play = new Play()) {
			start(play, true, true);
			Debug.LogError("first");
			Debug.LogError("second");
			Debug.LogError("third");
			// Nine seconds in, only the first error has been reported. By 11 seconds the third
			// follows; the second, logged right after the first, is never sent.
			Engine.run(9);
			Assert.Single(play.sent("exception"));
			Engine.run(2);
			Assert.Equal(new[] { "first", "third" }, play.sent("exception").Select(js => js.Split("\"message\":\"")[1].Split('"')[0]));
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void noUpToDateWithinTheWatchdogsTimeLosesTheConnection(bool upToDate) {
		using (Play play = new Play()) {
			start(play, true, true);
			Assert.Single(play.sent("fbLoginSuccess"));
			if (upToDate) play.page("{\"what\":\"upToDate\"}");
			// The watchdog's limit is 45 seconds: no popup at 44, and at 46 the popup and one
			// exception appear unless upToDate arrived.
			Engine.run(44);
			Assert.Null(GameObject.Find("ReconnectPopup(Clone)"));
			Engine.run(2);
			Assert.Equal(!upToDate, GameObject.Find("ReconnectPopup(Clone)") != null);
			Assert.Equal(upToDate ? 0 : 1, play.sent("exception").Count(js => js.Contains("We haven't been able to connect for 45 seconds")));
		}
	}

	[Theory]
	[InlineData(false, false, "", "pullsPerTurn", "5")]
	[InlineData(true, false, "powerup_", "powerup_magnet_distance", "150.5")]
	[InlineData(false, true, "camera_", "camera_enablePanning", "False")]
	public void theInspectorListsConfigFieldsByPageAndWritesEditsBack(bool powerups, bool camera, string prefix, string field, string typed) {
		using (Play play = new Play()) {
			Config config = start(play, true, true);
			Inspector inspector = Play.add<Inspector>("Inspector");
			inspector.target = config;
			inspector.isEnabled = true;
			// The two flags choose the page: neither shows plain fields, powerups shows powerup_
			// fields, camera shows camera_ fields.
			inspector.isPowerups = powerups;
			inspector.isCameraModes = camera;
			// Boolean fields are edited through a toggle, and every other field through typed
			// text.
			if (typed == "True" || typed == "False") GUI.toggled[field] = typed == "True";
			else GUI.typed[field] = typed;
			Engine.frames(2);
			Assert.Contains(field, GUI.labels);
			// On the plain page no label starts with powerup_ or camera_; on the others every
			// label starts with the page's prefix.
			Assert.All(GUI.labels, label => Assert.True(prefix == "" ? !label.StartsWith("powerup_") && !label.StartsWith("camera_") : label.StartsWith(prefix)));
			Assert.DoesNotContain("economySettings", GUI.labels);
			Assert.DoesNotContain("winnerName", GUI.labels);
			// The field's new value, written as invariant text, must equal what was typed: "150.5"
			// stays "150.5" and a toggle reads "False".
			Assert.Equal(typed, System.Convert.ToString(typeof(Config).GetField(field).GetValue(config), System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	[Fact]
	public void theInspectorLeavesAnUntouchedFloatAsItIsUnderACommaDecimalCulture() {
		// The culture is saved first and restored in finally, so a failed frame cannot leave
		// German formatting for later tests.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		using (Play play = new Play()) {
			Config config = start(play, true, true);
			Inspector inspector = Play.add<Inspector>("Inspector");
			inspector.target = config;
			inspector.isEnabled = true;
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try {
				Engine.frames(2);
			} finally {
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			// Drawing respawnRate as text under a comma culture and reading it back must not
			// change 0.5.
			Assert.Equal(0.5f, config.respawnRate);
		}
	}

	[Theory]
	[InlineData("pullsPerTurn", "")]
	[InlineData("respawnRate", "-")]
	public void theInspectorKeepsAValueWhileItsFieldIsNotANumberYet(string field, string typed) {
		using (Play play = new Play()) {
			Config config = start(play, true, true);
			object before = typeof(Config).GetField(field).GetValue(config);
			Inspector inspector = Play.add<Inspector>("Inspector");
			inspector.target = config;
			inspector.isEnabled = true;
			// Empty text and a lone minus sign are not numbers, so the field must keep its earlier
			// value without logging errors.
			GUI.typed[field] = typed;
			Engine.frames(2);
			Assert.Empty(play.errors);
			Assert.Equal(before, typeof(Config).GetField(field).GetValue(config));
		}
	}

	[Fact]
	public void aButtonShowsItsTextFromItsFirstEnableAndADisabledOneStaysOffWhenShownAgain() {
		using (Play play = new Play()) {
			GameObject go = new GameObject("Button");
			// The object is inactive while the button and its label are set up, so the text must
			// appear on first enable.
			go.SetActive(false);
			tk2dUIItem item = go.AddComponent<tk2dUIItem>();
			FenralinButton button = go.AddComponent<FenralinButton>();
			button.eventName = "pressed";
			button.buttonText = "PLAY";
			tk2dTextMesh label = Play.add<tk2dTextMesh>("Label");
			label.transform.parent = go.transform;
			go.SetActive(true);
			Engine.frame();
			Assert.Equal("PLAY", label.text);

			int presses = 0;
			EventManager.subscribe("pressed", (System.Action)(() => presses++), new object());
			// A disabled button is hidden and shown again; a click must still not fire "pressed".
			// After it is enabled again, one click fires once.
			button.setEnabled(false);
			go.SetActive(false);
			go.SetActive(true);
			item.simulateClick();
			Assert.Equal(0, presses);
			button.setEnabled(true);
			item.simulateClick();
			Assert.Equal(1, presses);
		}
	}

	[Theory]
	[InlineData("x")]
	[InlineData("y")]
	public void aDraggedKnobFollowsTheFingerAlongItsAxisWithinItsTrack(string axis) {
		using (Play play = new Play()) {
			Camera camera = Play.add<Camera>("Main Camera");
			camera.tag = "MainCamera";
			tk2dSlicedSprite track = Play.add<tk2dSlicedSprite>("Track");
			// The track is 200 long along the chosen axis and 20 across it.
			track.dimensions = axis == "x" ? new Vector2(200, 20) : new Vector2(20, 200);
			FenralinDraggableButton knob = Play.add<tk2dUIItem>("Knob").gameObject.AddComponent<FenralinDraggableButton>();
			knob.axis = axis;
			knob.track = track;
			Engine.frame();
			// Pressed 3 left of and 5 below the knob's centre, then moved by (30, 40), then far away.
			Engine.setMouse(camera.WorldToScreenPoint(new Vector3(-3, -5, 0)), true);
			Assert.True(knob.uiItem.simulatePress());
			Engine.setMouse(camera.WorldToScreenPoint(new Vector3(27, 35, 0)), true);
			Engine.frame();
			Assert.Equal(axis == "x" ? new Vector3(30, 0, 0) : new Vector3(0, 40, 0), knob.transform.position);
			Engine.setMouse(camera.WorldToScreenPoint(new Vector3(500, 500, 0)), true);
			Engine.frame();
			Assert.Equal(axis == "x" ? new Vector3(90, 0, 0) : new Vector3(0, 90, 0), knob.transform.position);
		}
	}

	// J20: a coin pack bought through Google Play is reported to GameAnalytics in cents.
	[Fact]
	public void aCoinPurchaseIsReportedWithItsPriceInCents() {
		using (Play play = new Play()) {
			start(play, true, true);
			// The next purchase succeeds.
			GoogleIAB.testPurchaseSucceeds = true;
			play.page("{\"what\":\"coinPackSelected\",\"data\":{\"productId\":\"coinpack.10000\",\"coinsAmount\":10000,\"price\":1.99,\"currencyCode\":\"USD\"}}");
			Engine.frames(3);
			// A price of 1.99 is reported as 199 in the business event.
			Assert.Contains("GA business event: purchase:10000coinPack:source:unknown 199 USD", play.logs);
		}
	}
}
