/*
 * Builds minimal Customize, DailyReward and LevelUp scenes in code and drives them through a Play
 * harness with simulated clicks, frames and page messages. Each scene builder is added to
 * Engine.levelLoading and does nothing unless the loading level's name matches, so several
 * builders can be registered at once. make builds the hierarchy from "Parent/Child" paths, so
 * parents have to be made first. returningPlayer seeds PlayerPrefs, boots, and then sends a
 * balance and edited economy settings to the page. Each test runs inside a using block for Play
 * and checks saved prefs, messages sent to the page and logged errors.
 */
using System;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J4, J12, J13: the Customize, DailyReward and LevelUp scenes, built from the objects their code
// looks up.
public class ScreenTests {
	/// <summary>
	/// Shorthand component lists for make: sprite, text mesh, UI item and button; U followed by B
	/// makes a clickable button.
	/// </summary>
	static readonly Type S = typeof(tk2dSprite), T = typeof(tk2dTextMesh), U = typeof(tk2dUIItem), B = typeof(FenralinButton);

	/// <summary>A scene object at a path ("Parent/Name", the parent already made), its components added in order.</summary>
	static GameObject make(string path, params Type[] types) {
		// With no slash, LastIndexOf gives -1, so Substring(0) keeps the whole path as the name
		// and the parent step is skipped. For "Moonster/Face", slash is 8, the name is "Face" and
		// the parent is found as "Moonster". If the parent does not exist yet, GameObject.Find
		// returns null and the .transform access throws.
		int slash = path.LastIndexOf('/');
		GameObject go = new GameObject(path.Substring(slash + 1));
		if (slash > 0) go.transform.parent = GameObject.Find(path.Substring(0, slash)).transform;
		// Components are added in the order they are passed.
		foreach (Type t in types) go.AddComponent(t);
		return go;
	}

	static FenralinButton button(string path, string eventName) {
		// The UI item goes on before the button, and eventName is set only once both components
		// exist.
		FenralinButton b = make(path, U, B).GetComponent<FenralinButton>();
		b.eventName = eventName;
		return b;
	}

	/// <summary>
	/// Fails the test if simulateClick reports false, so a click that was not taken cannot pass
	/// silently.
	/// </summary>
	static void click(GameObject go) { Assert.True(go.GetComponent<tk2dUIItem>().simulateClick()); }

	// Scenes are built before Play's own camera is added, so this one is the main camera.
	static void camera() { make("Main Camera", typeof(Camera), typeof(tk2dCamera)).tag = "MainCamera"; }

	/// <summary>
	/// Returns the first live object of the type, or null if there is none.
	/// </summary>
	static T find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	/// <summary>A returning player with 20000 coins; the page sends the local settings, changed by edit.</summary>
	static void returningPlayer(Play play, Action<JSONNode> edit) {
		// A saved appearance, tutorial level 3 and both onboarding flags set to "true" make boot
		// treat the player as already past customization, Facebook and push steps.
		PlayerPrefs.SetString("myMoonsterAppearance", "{\"primaryBodyColor\":\"RGBA(255, 55, 59, 255)\",\"secondaryBodyColor\":\"RGBA(213, 25, 39, 255)\",\"primaryTextureColor\":\"RGBA(177, 77, 173, 255)\",\"secondaryTextureColor\":\"RGBA(117, 50, 172, 255)\",\"textureName\":\"texture_01_inca\"}");
		PlayerPrefs.SetInt("current_tutorial_level", 3);
		PlayerPrefs.SetString("facebookConnected", "true");
		PlayerPrefs.SetString("pushPermissionRequested", "true");
		play.boot();
		// Starts from the bundled local settings, so edit only needs to change the keys a test
		// cares about. The edited node is turned back into JSON by string concatenation.
		JSONNode settings = JSON.Parse(Resources.Load<TextAsset>("localEconomySettings").text);
		edit(settings);
		// The balance is sent before the settings, so screens opened by the settings already see
		// 20000 coins.
		play.page("{\"what\":\"currentBalance\",\"data\":20000}");
		play.page("{\"what\":\"economySettings\",\"data\":" + settings + "}");
	}

	/// <summary>
	/// Body, Texture and Face sprites exist before MoonsterAppearance is added, since it is
	/// attached last.
	/// </summary>
	static void moonster() {
		make("Moonster", S);
		make("Moonster/Texture", S);
		make("Moonster/Face", S);
		GameObject.Find("Moonster").AddComponent<MoonsterAppearance>();
	}

	static void profileBar() {
		make("UserProfileBar", S);
		// Every label and sprite under the bar is made before the UserProfileBar component is
		// attached at the end.
		foreach (string label in new[] { "CoinsLabel", "RankLabel", "XpLabel", "LevelLabel" }) make("UserProfileBar/" + label, T);
		foreach (string sprite in new[] { "XpBar", "XpFiller", "XpRays", "CoinsRays", "RankRays" }) make("UserProfileBar/" + sprite, S);
		button("UserProfileBar/XpButton", "xpButtonClicked");
		// animationTime 1 keeps the bar's animations short compared with the seconds the tests
		// run.
		GameObject.Find("UserProfileBar").AddComponent<UserProfileBar>().animationTime = 1;
	}

	// ---- J4 ----

	static void colorBar(string bar, bool texture, params Color32[] colors) {
		// Each item's sprite shows the swatch colour, and colorVariant keeps only the red channel
		// with zero green and blue and full alpha. For example, (255, 202, 0) gets the variant
		// (255, 0, 0, 255).
		make(bar);
		make(bar + "/Selector", U);
		make(bar + "/Selector/ColorSelectorPreview", S);
		// The same ColorSelector type serves both bars; textureColorBar marks the texture-colour
		// one.
		GameObject.Find(bar + "/Selector").AddComponent<ColorSelector>().textureColorBar = texture;
		for (int i = 0; i < colors.Length; i++) {
			GameObject item = make(bar + "/Color" + i, S, U, B);
			item.GetComponent<tk2dSprite>().color = colors[i];
			item.AddComponent<ColorBarItem>().colorVariant = new Color32(colors[i].r, 0, 0, 255);
		}
	}

	static void customizeScene(string level) {
		// Runs for every level load and builds nothing unless the level is "Customize".
		if (level != "Customize") return;
		camera();
		make("Spinner");
		make("Fader", typeof(tk2dSlicedSprite), typeof(Fader));
		moonster();
		colorBar("BodyColors", false, new Color32(255, 55, 59, 255), new Color32(255, 202, 0, 255));
		colorBar("TextureColors", true, new Color32(177, 77, 173, 255), new Color32(0, 191, 255, 255));
		make("Textures");
		make("Textures/Selector", U, typeof(TextureSelector));
		foreach (string texture in new[] { "texture_01_inca", "texture_02_mistique" }) {
			make("Textures/" + texture, S, U, B);
			make("Textures/" + texture + "/TextureSelectorMoonster");
			// Each texture item's preview sprite is set to the texture's own name, the same names
			// the saved appearance uses.
			make("Textures/" + texture + "/TextureSelectorMoonster/Texture", S).GetComponent<tk2dSprite>().SetSprite(texture);
			GameObject.Find("Textures/" + texture).AddComponent<TextureBarItem>();
		}
		FenralinButton randomize = button("Randomize", "randomizeMoonster");
		make("Randomize/RandomizeButtonGraphic", S);
		// specificLogic links the button to its RandomizeButton component on the same object.
		randomize.specificLogic = randomize.gameObject.AddComponent<RandomizeButton>();
		button("Done", "customizeDone");
		// CustomizationLogic is created last, after every bar, selector and button it works with.
		make("CustomizationLogic", typeof(CustomizationLogic));
	}

	/// <summary>The item of a bar that is not selected now, so a click on it is a change.</summary>
	static GameObject other(string bar, Component selected) {
		// If Color0 (or texture_01_inca) is selected, the result is Color1 (or
		// texture_02_mistique). Any other selection gives back the first item.
		GameObject first = GameObject.Find(bar + "/" + (bar == "Textures" ? "texture_01_inca" : "Color0"));
		return selected.gameObject == first ? GameObject.Find(bar + "/" + (bar == "Textures" ? "texture_02_mistique" : "Color1")) : first;
	}

	[Theory]
	[InlineData(false, "Comparison")]
	[InlineData(true, "FirstFacebookConnect")]
	public void customizedMoonsterIsSavedSentAndTheNextSceneRequested(bool skipTutorial, string next) {
		// Config.skipTutorial is set after 1.5 seconds of running, once boot and the Customize
		// load have happened. The expected next level is "Comparison" when it is false and
		// "FirstFacebookConnect" when it is true.
		using (Play play = new Play()) {
			Engine.levelLoading += customizeScene;
			play.boot();
			Engine.run(1.5f);
			find<Config>().skipTutorial = skipTutorial;
			MoonsterAppearance moonster = find<MoonsterAppearance>();
			ColorSelector body = GameObject.Find("BodyColors/Selector").GetComponent<ColorSelector>();
			ColorSelector textureColor = GameObject.Find("TextureColors/Selector").GetComponent<ColorSelector>();
			TextureSelector texture = find<TextureSelector>();
			// The first random look reached the moonster; so does the randomize button's.
			click(GameObject.Find("Randomize"));
			// After Randomize, the selected body colour and texture are the ones the moonster
			// shows.
			Assert.Equal(body.selectedColorItem.color, moonster.primaryBodyColor);
			Assert.Equal(texture.selectedTextureItem.name, moonster.textureName);

			// Picking items that are not selected now makes each click a real change in body
			// colour, texture colour and texture.
			ColorBarItem bodyPick = other("BodyColors", body.selectedColorItem).GetComponent<ColorBarItem>(), colorPick = other("TextureColors", textureColor.selectedColorItem).GetComponent<ColorBarItem>();
			GameObject texturePick = other("Textures", texture.selectedTextureItem);
			click(bodyPick.gameObject);
			click(colorPick.gameObject);
			click(texturePick);
			// The expected JSON is built from the picked items before Done is clicked. Key order
			// is primary body, secondary body, primary texture, secondary texture, texture name,
			// and the secondary colours come from each item's colorVariant.
			string expected = "{\"primaryBodyColor\":\"" + bodyPick.color + "\",\"secondaryBodyColor\":\"" + bodyPick.colorVariant + "\",\"primaryTextureColor\":\"" + colorPick.color + "\",\"secondaryTextureColor\":\"" + colorPick.colorVariant + "\",\"textureName\":\"" + texturePick.name + "\"}";
			click(GameObject.Find("Done"));

			Assert.Equal(expected, PlayerPrefs.GetString("myMoonsterAppearance"));
			// The first moonsterAppearanceSelected message must wrap the same appearance JSON that
			// was saved.
			Assert.Contains("{\"what\":\"moonsterAppearanceSelected\",\"data\":" + expected + "}", play.sent("moonsterAppearanceSelected")[0]);
			Assert.Equal(next, PlayerPrefs.GetString("loading_level"));
			Assert.Empty(play.errors);
		}
	}

	// The tutorial's overlay doubles the moonster; a ghost blink meanwhile keeps that size.
	[Fact]
	public void aBlinkWhileScaledUpKeepsTheScaledSize() {
		using (Play play = new Play()) {
			// A Tail sprite is added as well as the parts the scenes use.
			foreach (string part in new[] { "Moonster", "Moonster/Texture", "Moonster/Face", "Moonster/Tail" }) make(part, S);
			MoonsterAppearance appearance = GameObject.Find("Moonster").AddComponent<MoonsterAppearance>();
			Vector2 size = appearance.body.visibleSize;
			// Scale up by 2, blink out and in, and the body must still be twice its size. Scaling
			// down by 2 then restores the size captured before.
			appearance.scaleUp(2);
			appearance.blinkOut();
			appearance.blinkIn();
			Assert.Equal(size * 2, (Vector2)appearance.body.visibleSize);
			appearance.scaleDown(2);
			Assert.Equal(size, (Vector2)appearance.body.visibleSize);
		}
	}

	// ---- J12 ----

	static void dailyRewardScene(string level) {
		// Builds nothing unless the level is "DailyReward".
		if (level != "DailyReward") return;
		camera();
		make("Header", S);
		make("tk2dCamera");
		make("tk2dCamera/TopMiddle");
		make("tk2dCamera/TopMiddle/RollingContent");
		make("UndefinedBottom");
		make("UndefinedTop");
		make("RollerForeground", S);
		make("ClippedCamera", typeof(tk2dCamera));
		SlotMachine slots = make("SlotMachine", S, typeof(SlotMachine)).GetComponent<SlotMachine>();
		// A rolling time of 1 second lets the 4-second run below cover the whole spin.
		slots.speed = 30;
		slots.rollingTime = 1;
		make("SpinButton", U);
		make("SpinButton/ButtonGraphic", S);
		make("SpinButton/ButtonGraphic/Label", T);
		// DailyRewardSlotButton goes on after the button's graphic and label children exist.
		GameObject.Find("SpinButton").AddComponent<DailyRewardSlotButton>();
		profileBar();
		make("DailyRewardLogic", typeof(DailyRewardLogic));
	}

	[Fact]
	public void dailySpinStopsOnTheRewardTheChancesGiveAwardsItAndGoesOn() {
		using (Play play = new Play()) {
			Engine.levelLoading += dailyRewardScene;
			returningPlayer(play, settings => {
				// Only the third of the six chances is non-zero, so the spin can only stop on
				// reward_2.
				settings["showDailyReward"] = new JSONData(true);
				settings["rewardChances"] = JSON.Parse("[0, 0, 1, 0, 0, 0]");
			});
			// A single frame is enough to move from boot into the DailyReward scene.
			Engine.frame();
			Assert.Equal("DailyReward", Application.loadedLevelName);
			click(GameObject.Find("SpinButton"));
			Engine.run(4);
			// A stopped reel leaves reward_2 at the same height as UndefinedBottom.
			Assert.Equal(GameObject.Find("UndefinedBottom").transform.position.y, GameObject.Find("reward_2").transform.position.y);
			// 20000 seeded coins plus the 500 reported in gainedCoins gives 20500.
			Assert.Equal(20500, CurrencyManager.getCurrentBalance());
			Assert.Contains("{\"what\":\"gainedCoins\",\"data\":500}", play.sent("gainedCoins")[0]);

			// One click, one load request.
			int requests = 0;
			// The new object() is only a subscriber key; each levelLoadRequest increments the
			// counter.
			EventManager.subscribe("levelLoadRequest", (Action<string>)(level => requests++), new object());
			// After the spin, the same button reads START PLAYING. Clicking it shows the web view,
			// saves Comparison as the next level and asks for exactly one load.
			click(GameObject.Find("SpinButton"));
			Assert.Equal("START PLAYING", GameObject.Find("Label").GetComponent<tk2dTextMesh>().text);
			Assert.True(WebViewObject.isViewVisible());
			Assert.Equal("Comparison", PlayerPrefs.GetString("loading_level"));
			Assert.Equal(1, requests);
			Assert.Empty(play.errors);
		}
	}

	// ---- J13 ----

	static void levelUpScene(string level) {
		// Builds nothing unless the level is "LevelUp".
		if (level != "LevelUp") return;
		camera();
		make("Header", S);
		make("BackButton", U, typeof(BoxCollider));
		make("BackButton/ButtonGraphic", S);
		make("BackButton/ButtonGraphic/Icon", S);
		GameObject.Find("BackButton").AddComponent<BackButton>();
		profileBar();
		moonster();
		button("NextButton", "levelUpDoneButtonClick");
		make("NextButton/Label", T);
		make("MessageBanner", S);
		make("MessageBanner/MessageHolder");
		make("MessageBanner/MessageHolder/Message", T);
		make("MessageBanner/MessageHolder/PrizeIcon", S);
		GameObject.Find("MessageBanner").AddComponent<MessageBanner>();
		foreach (string name in new[] { "Spinner", "Rays", "LastLevelIcon", "Sparks", "BottomMiddle" }) make(name);
		make("NextLevelIcon", S);
		foreach (string name in new[] { "LastLevelLabel", "NextLevelLabel", "HeaderText" }) make(name, T);
		// The screen starts before the carousel, which it hides until the level-up roll is over.
		make("LevelUpScreen", typeof(LevelUpScreen));
		tk2dUIScrollableArea scroll = make("Carousel", typeof(tk2dUIScrollableArea)).GetComponent<tk2dUIScrollableArea>();
		scroll.backgroundUIItem = make("Carousel/Background", U, typeof(BoxCollider)).GetComponent<tk2dUIItem>();
		// The panel is the scroll area's content container, so items it creates are what the
		// carousel scrolls.
		ContentExposurePanel panel = make("Carousel/ContentExposurePanel", typeof(ContentExposurePanel)).GetComponent<ContentExposurePanel>();
		scroll.contentContainer = panel.gameObject;
		// Five still frames and half a second are small enough for the timed test runs to reach
		// the automatic unlock.
		panel.noScrollingFramesThreshold = 5;
		panel.delayBeforeAutoUnlock = 0.5f;
	}

	/// <summary>A returning player at a level, with the items of lower levels unlocked, taps the XP bar on the daily reward screen.</summary>
	static void toLevelUp(Play play, int level, bool levelupPending, bool levelupReward = true) {
		// Both builders are registered because the player passes through DailyReward before
		// reaching LevelUp.
		Engine.levelLoading += dailyRewardScene;
		Engine.levelLoading += levelUpScene;
		returningPlayer(play, settings => {
			settings["showDailyReward"] = new JSONData(true);
			// Marks every item whose unlocksAtLevel is below the player's level as unlocked. At
			// level 2, items at levels 0 and 1 are unlocked.
			foreach (JSONNode item in settings["contentExposureItems"].Childs) if (item["unlocksAtLevel"].AsInt < level) item["isUnlocked"] = new JSONData(true);
			// Removing levelupReward lets a test check the outcome when the settings have no such
			// key.
			if (!levelupReward) settings.AsObject.Remove("levelupReward");
		});
		// The server XP update sets the current level the level-up screen works from.
		play.page("{\"what\":\"updatedXpFromServer\",\"data\":{\"currentXp\":9000,\"xpInCurrentLevel\":0,\"currentLevel\":" + level + ",\"wonGems\":0}}");
		find<Config>().levelupPending = levelupPending;
		// Clicking the profile bar's XP button, then one frame, loads LevelUp.
		click(GameObject.Find("XpButton"));
		Engine.frame();
		Assert.Equal("LevelUp", Application.loadedLevelName);
	}

	/// <summary>
	/// Throws if ContentItem n or its UnlockButton child is missing.
	/// </summary>
	static GameObject unlockButton(int item) { return GameObject.Find("ContentItem" + item).transform.Find("UnlockButton").gameObject; }

	/// <summary>
	/// Searches every relayToServer message for an unlockContentItem with this id. A null id
	/// concatenates as an empty string, so it then looks for an empty contentItemId.
	/// </summary>
	static bool relayed(Play play, string itemId) { return play.sent("relayToServer").Exists(js => js.Contains("\"what\":\"unlockContentItem\"") && js.Contains("\"contentItemId\":\"" + itemId + "\"")); }

	/// <summary>
	/// At level 2, the balance gains 1000 with levelupReward and 100 without it. At level 8,
	/// arena_roundAbouts is unlocked and relayed and the balance stays at 20000.
	/// </summary>
	[Theory]
	[InlineData(2, null, true, 21000)]
	[InlineData(2, null, false, 20100)]
	[InlineData(8, "arena_roundAbouts", true, 20000)]
	public void levelUpUnlocksTheLevelsItemOrGivesTheRewardThenGoesToTheSessionList(int level, string unlocked, bool levelupReward, int balance) {
		using (Play play = new Play()) {
			// Shared before: the suggestion after the level-up is the plain next button.
			PlayerPrefs.SetString("SharedApp", "true");
			toLevelUp(play, level, true, levelupReward);
			// Eight seconds lets the level-up sequence and the carousel's automatic unlock finish.
			Engine.run(8);
			Assert.Equal(balance, CurrencyManager.getCurrentBalance());
			Assert.Equal(unlocked != null, relayed(play, unlocked));
			// recentlyUnlockedArena is set only in the case that unlocks an item.
			Assert.Equal(unlocked != null ? "Level202" : "", PlayerPrefs.GetString("recentlyUnlockedArena"));
			// The carousel panel holds 14 children whatever the level.
			Assert.Equal(14, GameObject.Find("ContentExposurePanel").transform.childCount);

			click(GameObject.Find("NextButton"));
			// The next button deselects the session once and queues Comparison.
			Assert.Single(play.sent("deselectSession"));
			Assert.Equal("Comparison", PlayerPrefs.GetString("loading_level"));
			Assert.Empty(play.errors);
		}
	}

	// Started on its own, the screen brings the app-wide Config and the history from the resources.
	[Fact]
	public void theLevelUpSceneWithoutConfigLoadsItsOwn() {
		using (Play play = new Play()) {
			Engine.levelLoading += levelUpScene;
			// Loads LevelUp directly, with no boot before it, so nothing app-wide exists yet.
			Application.LoadLevel("LevelUp");
			Engine.frames(2);
			Assert.NotNull(find<Config>());
			Assert.NotNull(find<ReplayManager>());
		}
	}

	[Theory]
	[InlineData(20000)]
	[InlineData(5000)]
	public void theNextItemUnlocksEarlyForItsPriceOrTheStoreOpens(int balance) {
		using (Play play = new Play()) {
			// At level 0 with no pending level-up, the screen opens straight on the carousel.
			toLevelUp(play, 0, false);
			// A balance of 20000 can pay the 10000-coin price; 5000 cannot.
			play.page("{\"what\":\"currentBalance\",\"data\":" + balance + "}");
			// My progress: the item after the unlocked ones (Multiply, level 1, 10000 coins) offers its button.
			Assert.False(unlockButton(2).activeSelf);
			// Only ContentItem1's unlock button is pressed; ContentItem2's stays hidden until the
			// purchase goes through.
			click(unlockButton(1));
			// Frames, not seconds: the open store stops game time.
			Engine.frames(150);
			// With 20000 the balance drops to 10000, the item is unlocked and relayed, and no
			// store is shown. With 5000 the balance stays and one showStore is sent.
			bool paid = balance >= 10000;
			Assert.Equal(paid, ContentManager.isContentItemUnlocked("powerup_Multiply"));
			Assert.Equal(paid, relayed(play, "powerup_Multiply"));
			Assert.Equal(paid ? balance - 10000 : balance, CurrencyManager.getCurrentBalance());
			Assert.Equal(paid ? 0 : 1, play.sent("showStore").Count);
			if (!paid) {
				// While the store is open, the carousel background's collider is off, so the area
				// cannot scroll. Cancelling the store leaves the item locked.
				Assert.False(GameObject.Find("Background").GetComponent<Collider>().enabled);
				play.page("{\"what\":\"storeCanceled\"}");
				Assert.False(ContentManager.isContentItemUnlocked("powerup_Multiply"));
			}
			// Scrolling is back, and the button has moved on only if the item was bought.
			Assert.True(GameObject.Find("Background").GetComponent<Collider>().enabled);
			// The next item's button appears only after a real purchase.
			Assert.Equal(paid, unlockButton(2).activeSelf);
			Assert.Empty(play.errors);
		}
	}
}
