using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J14, J15, J23, J26: coins and store, XP and levels, post-turn suggestions, pass and play.
public class EconomyTests {
	static void returningPlayer(Play play) {
		PlayerPrefs.SetString("myMoonsterAppearance", "{}");
		PlayerPrefs.SetInt("current_tutorial_level", 3);
		PlayerPrefs.SetString("facebookConnected", "true");
		PlayerPrefs.SetString("pushPermissionRequested", "true");
		play.boot();
	}

	/// <summary>A returning player whose page sent the local settings: the session list is up over the Comparison scene.</summary>
	static Config settled(Play play, Action<JSONNode> edit = null) {
		Engine.levelLoading += comparison;
		returningPlayer(play);
		JSONNode settings = JSON.Parse(((TextAsset)Resources.Load("localEconomySettings")).text);
		if (edit != null) edit(settings);
		play.page("{\"what\":\"economySettings\",\"data\":" + settings + "}");
		return (Config)Object.FindObjectOfType(typeof(Config));
	}

	// The Comparison scene as the suggestion panel and the profile bar look it up. The screen
	// itself (J5/J6) only hosts them here: it is kept from starting, and its spinner is given.
	static void comparison(string level) {
		if (level != "Comparison") return;
		Play.add<tk2dSprite>("Header");
		Play.add<tk2dTextMesh>("Text").transform.parent = Play.add<tk2dSprite>("FinishLineBanner").transform;
		new GameObject("BottomMiddle");
		ComparisonScreen screen = Play.add<ComparisonScreen>("ComparisonScreen");
		screen.enabled = false;
		screen.spinner = new GameObject("Spinner");
		Transform bar = Play.add<tk2dSprite>("UserProfileBar").transform;
		foreach (string name in new[] { "CoinsLabel", "RankLabel", "XpLabel", "LevelLabel" }) Play.add<tk2dTextMesh>(name).transform.parent = bar;
		foreach (string name in new[] { "XpBar", "XpFiller" }) Play.add<tk2dSlicedSprite>(name).transform.parent = bar;
		foreach (string name in new[] { "XpRays", "CoinsRays", "RankRays" }) Play.add<tk2dSprite>(name).transform.parent = bar;
		bar.gameObject.AddComponent<UserProfileBar>().animationTime = 1;
		Play.add<tk2dUIDropDownMenu>("LevelSelection").SelectedItem = "-1";
		Play.add<tk2dUIItem>("PassAndPlay").gameObject.AddComponent<playButton>();
	}

	static T find<T>() where T : Object { return (T)Object.FindObjectOfType(typeof(T)); }

	[Fact]
	public void balanceFromThePagePaysAndAwards() {
		using (Play play = new Play()) {
			returningPlayer(play);
			play.page("{\"what\":\"currentBalance\",\"data\":1000}");
			bool? paid = null;
			CurrencyManager.pay(300, "redo", (Action<bool>)(ok => paid = ok));
			Assert.True(paid);
			Assert.Equal(700, CurrencyManager.getCurrentBalance());
			Assert.Contains("\"data\":-300", play.sent("gainedCoins")[0]);
			CurrencyManager.award(50);
			Assert.Equal(750, CurrencyManager.getCurrentBalance());
			Assert.Contains("\"data\":50", play.sent("gainedCoins")[1]);
			Assert.Empty(play.errors);
		}
	}

	// Too few coins: nothing is paid and the store opens, freezing time. The store is left, or a
	// coin pack is bought through Google Play, which pays only when the test says so; either way
	// the store closes and the payment answers false.
	[Theory]
	[InlineData(null, 100)]
	[InlineData(false, 100)]
	[InlineData(true, 10100)]
	public void payingWithTooFewCoinsOpensTheStore(bool? purchasePays, int balance) {
		using (Play play = new Play()) {
			returningPlayer(play);
			play.page("{\"what\":\"currentBalance\",\"data\":100}");
			bool? paid = null;
			CurrencyManager.pay(300, "redo", (Action<bool>)(ok => paid = ok));
			Assert.Null(paid);
			Assert.Empty(play.sent("gainedCoins"));
			Assert.Single(play.sent("showStore"));
			Assert.True(WebViewObject.isViewVisible());
			Assert.Equal(0, Time.timeScale);

			GoogleIAB.testPurchaseSucceeds = purchasePays == true;
			if (purchasePays == null) play.page("{\"what\":\"storeCanceled\"}");
			else play.page("{\"what\":\"coinPackSelected\",\"data\":{\"productId\":\"coinpack.10000\",\"coinsAmount\":10000,\"price\":1.99,\"currencyCode\":\"USD\"}}");
			Engine.frames(3);
			Assert.False(paid);
			Assert.Equal(balance, CurrencyManager.getCurrentBalance());
			Assert.Equal(purchasePays == true ? 1 : 0, play.sent("gainedCoins").Count);
			Assert.Equal(purchasePays == false ? new[] { "purchase failed with error: " + GoogleIAB.purchaseFailureMessage } : new string[0], play.errors);
			Assert.False(WebViewObject.isViewVisible());
			Assert.Equal(1, Time.timeScale);
		}
	}

	// The settings' xpPerLevel gives each level the need of the highest level listed at or below
	// it; with no table a level needs 500.
	[Fact]
	public void eachLevelNeedsTheXpOfTheClosestListedLevelBelow() {
		using (Play play = new Play()) {
			returningPlayer(play);
			Assert.Equal(500, XpManager.getXpPerLevel(2));
			play.page("{\"what\":\"economySettings\",\"data\":" + ((TextAsset)Resources.Load("localEconomySettings")).text + "}");
			Assert.Equal(new[] { 1500, 1500, 4800, 6000, 6000, 15000, 15000 }, Array.ConvertAll(new[] { 0, 1, 2, 3, 9, 10, 40 }, XpManager.getXpPerLevel));
		}
	}

	// J15: a turn's XP (xpPerGem, 10, for each gem) fills the bar; past the level's need
	// (xpPerLevel of the settings) the level goes up, the page is told, and the session list gives
	// way to LevelUp.
	[Fact]
	public void aTurnsXpRaisesTheLevelAndLevelUpFollows() {
		using (Play play = new Play()) {
			Config config = settled(play);
			play.page("{\"what\":\"updatedXpFromServer\",\"data\":{\"currentXp\":2700,\"xpInCurrentLevel\":1200,\"currentLevel\":1,\"wonGems\":3}}");
			Assert.Equal(1500, XpManager.xpToLevelUp());
			EventManager.trigger("gemsCollectedInTurn", new UnityScript.Lang.Array(40));
			find<UserProfileBar>().updateXpBar(true);
			Assert.True(config.levelupPending);
			Engine.run(1.1f);
			Assert.Equal(2, XpManager.getCurrentLevel());
			Assert.Equal(100, XpManager.getXpInCurrentLevel());
			Assert.Contains("{\"currentXp\":3100,\"xpInCurrentLevel\":100,\"currentLevel\":2,\"wonGems\":3}", play.sent("updatedXp")[0]);
			Assert.Equal("2", GameObject.Find("LevelLabel").GetComponent<tk2dTextMesh>().text);

			play.page("{\"what\":\"currentBalance\",\"data\":1000}");
			EventManager.trigger("coinsAward", 250f);
			Engine.run(1.1f);
			Assert.Equal(1250, CurrencyManager.getCurrentBalance());
			Assert.Equal("1250", GameObject.Find("CoinsLabel").GetComponent<tk2dTextMesh>().text);

			// A second win's gems come before the first's count is done: both are kept.
			find<UserProfileBar>().animateWonGems(5);
			Engine.run(1);
			find<UserProfileBar>().animateWonGems(7);
			Engine.run(2.1f);
			Assert.Equal(15, XpManager.getWonGems());

			Object.Instantiate(Resources.Load("GameHistory"));
			Engine.frame();
			EventManager.trigger("sessionDeselection");
			Engine.frame();
			Assert.Equal("LevelUp", play.levels[play.levels.Count - 1]);
			Assert.Empty(play.errors);
		}
	}

	// J23: after a turn the panel offers to nudge the idle opponent of the page's suggestionData,
	// once the XP animation is done; accepting relays the nudge and the next suggestion follows.
	[Fact]
	public void aNudgeIsSuggestedAfterATurnAndRelayedWhenAccepted() {
		using (Play play = new Play()) {
			settled(play);
			Object.Instantiate(Resources.Load("GameHistory"));
			Engine.frame();
			play.page("{\"what\":\"suggestionData\",\"data\":{\"sessionCount\":7,\"sessionToNudgeParticipantId\":\"guest_ann\"}}");
			play.page("{\"what\":\"setVisiblity\",\"data\":false}");
			int accepted = 0;
			EventManager.subscribe("NudgeSuggestionAccepted", (Action)(() => accepted++), new object());

			SuggestionPanel panel = SuggestionLogic.setupSuggestionPanel();
			Engine.frames(3);
			Assert.Empty(play.sent("suggestionDisplayed"));
			EventManager.trigger("xpAnimationComplete");
			Assert.Contains("\"data\":{\"suggestionType\":\"Nudge\",\"id\":\"guest_ann\"}", play.sent("suggestionDisplayed")[0]);
			Assert.Equal("with Unknown", panel.transform.Find("SuggestionItem/TextHolder/Subtitle").GetComponent<tk2dTextMesh>().text);
			Engine.run(1);

			Assert.True(panel.GetComponentInChildren<tk2dUIItem>().simulateClick());
			Assert.Equal(1, accepted);
			Assert.Contains("\"data\":\"Nudge\"", play.sent("suggestionAccepted")[0]);
			Assert.Contains("\"data\":{\"what\":\"nudge\",\"recipientId\":\"guest_ann\"}", play.sent("relayToServer")[0]);
			Assert.Contains("\"suggestionType\":\"Share\"", play.sent("suggestionDisplayed")[1]);
			Assert.Empty(play.errors);
		}
	}

	// The first rule that holds picks the suggestion: a pending turn, a friend or a random opponent
	// for a new game (counted, early sessions only, random always after the intro and twice more
	// without Facebook), a nudge, Facebook connect, an invite, sharing, else the screen's own button.
	[Theory]
	[InlineData("sessionToPlayParticipantId:p,sessionToNudgeParticipantId:n", "", "MyTurn")]
	[InlineData("sessionToPlayParticipantId:p,suggestedRandomInviteeId:r,sessionCount:7", "recentlyUnlockedArena=Level202", "MyTurn")]
	[InlineData("suggestedRandomInviteeId:r,sessionCount:7", "recentlyUnlockedArena=Level202", "NewGameRandom")]
	[InlineData("suggestedFriendInviteeId:f,sessionCount:2", "", "NewGameFriend")]
	[InlineData("suggestedFriendInviteeId:f,suggestedRandomInviteeId:r,sessionToNudgeParticipantId:n,sessionCount:2", "Suggestion_NewGameFriendCount=3,Suggestion_NewGameRandomCount=3", "Nudge")]
	[InlineData("suggestedRandomInviteeId:r,sessionCount:2", "facebookConnected=false,Suggestion_NewGameRandomCount=4", "NewGameRandom")]
	[InlineData("suggestedViralInviteeId:v", "facebookConnected=false", "FacebookConnect")]
	[InlineData("suggestedViralInviteeId:v", "", "Invite")]
	[InlineData("suggestedViralInviteeId:v", "Suggestion_InviteCount=3", "Share")]
	[InlineData("", "SharedApp=true", "NextButton")]
	public void theFirstSuggestionItsRulesAllowIsChosen(string data, string prefs, string type) {
		using (Play play = new Play()) {
			settled(play);
			Object.Instantiate(Resources.Load("GameHistory"));
			Engine.frame();
			JSONClass message = new JSONClass();
			message["what"] = "suggestionData";
			foreach (string pair in data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) message["data"][pair.Split(':')[0]] = pair.Split(':')[1];
			play.page(message.ToString());
			foreach (string pair in prefs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split('=');
				int n;
				if (int.TryParse(kv[1], out n)) PlayerPrefs.SetInt(kv[0], n); else PlayerPrefs.SetString(kv[0], kv[1]);
			}
			SuggestionLogic logic = Play.add<SuggestionLogic>("SuggestionLogic");
			logic.setCurrentSuggestion();
			Assert.Equal(type, logic.currentSuggestionType.ToString());
		}
	}

	// J26: the page picks pass and play; an unlocked arena loads, and the two local players take
	// turns in it, with no move sent to the server.
	[Fact]
	public void passAndPlayAlternatesTheLocalPlayersInAnUnlockedArena() {
		using (Play play = new Play()) {
			settled(play);
			Engine.levelLoading += level => { if (level.StartsWith("Level")) Arena.build(); };
			ReplayManager replayManager = Object.Instantiate(Resources.Load("GameHistory") as GameObject).GetComponent<ReplayManager>();
			Engine.frame();
			play.page("{\"what\":\"passAndPlaySelected\"}");
			Engine.frames(3);
			Assert.Equal("Level201", play.levels[play.levels.Count - 1]);
			for (int player = 0; player < 2; player++) {
				if (player == 1) {
					Application.LoadLevel("Level201");
					Engine.frames(3);
				}
				Arena.play();
				Assert.Equal(player, Moonster.getCurrentPlayer().playerNumber);
				// Its pulls are spent (J7 plays them): the turn ends by itself.
				Moonster.getCurrentPlayer().remainingPulls = 0;
				Engine.run(3);
				Assert.Equal("Comparison", play.levels[play.levels.Count - 1]);
				Assert.Equal(1 - player, replayManager.currentState.currentPlayerNumber);
			}
			Assert.Empty(play.sent("onUserMoveEnd"));
			Assert.Empty(play.errors);
		}
	}

	// Pass and play draws its arena from the unlocked items (here those reached, but the grid
	// arena) whose level the player has; an arena can disallow another.
	[Theory]
	[InlineData(0, "Level201")]
	[InlineData(12, "Level201,Level202")]
	[InlineData(18, "Level202,Level204")]
	public void passAndPlayArenasAreTheUnlockedOnesReached(int level, string arenas) {
		using (Play play = new Play()) {
			settled(play, settings => { foreach (JSONNode item in settings["contentExposureItems"].Childs) item["isUnlocked"].AsBool = item["unlocksAtLevel"].AsInt <= level && item["id"].Value != "arena_grid"; });
			Object.Instantiate(Resources.Load("GameHistory"));
			Engine.frame();
			play.page("{\"what\":\"updatedXpFromServer\",\"data\":{\"currentLevel\":" + level + "}}");
			find<Config>().passAndPlay = true;
			SortedSet<string> drawn = new SortedSet<string>();
			for (int i = 0; i < 60; i++) drawn.Add(find<LevelManager>().getRandomArenaName());
			Assert.Equal(arenas, string.Join(",", drawn));
		}
	}
}
