using System;
using UnityEngine;

/// <summary>
/// The Comparison scene as its code looks it up (by name, type and children), and the page's
/// messages that open a session in it.
/// </summary>
public static class Comparison {
	static readonly Type S = typeof(tk2dSprite), T = typeof(tk2dTextMesh), U = typeof(tk2dUIItem);
	public const string sessionId = "session-1";

	/// <summary>A returning player (player 1) reaches the session list: each "Comparison" load gets the scene's objects.</summary>
	public static void start(Play play) {
		PlayerPrefs.SetString("myMoonsterAppearance", "{\"textureName\":\"texture_01_inca\"}");
		PlayerPrefs.SetInt("current_tutorial_level", 3);
		PlayerPrefs.SetString("facebookConnected", "true");
		PlayerPrefs.SetString("pushPermissionRequested", "true");
		play.boot();
		Engine.levelLoading += level => { if (level == "Comparison") build(); };
		play.page("{\"what\":\"economySettings\",\"data\":{\"showDailyReward\":false," + ((TextAsset)Resources.Load("localEconomySettings")).text.Substring(1) + "}");
		Engine.frames(3);
	}

	/// <summary>A sessionState message for players 0 and 1 (the logged-in player is 1, with one win to the rival's two); extra adds members to its data.</summary>
	public static string session(string extra = "") {
		string participant = "{{\"userId\":\"user-{0}\",\"playerNumber\":{0},\"isCurrentPlayer\":{1},\"matchScore\":{2},\"currentLevel\":{2},\"user\":{{\"nickname\":\"P{0}\"}}}}";
		return "{\"what\":\"sessionState\",\"data\":{\"sessionId\":\"" + sessionId + "\",\"sessionType\":\"friend\",\"gameCounter\":3,\"participants\":["
			+ string.Format(participant, 0, "false", 2) + "," + string.Format(participant, 1, "true", 1) + "]" + extra + "}}";
	}

	/// <summary>The turn the page sends with a session: its first board, no steps (the recap needs none).</summary>
	public static string history(string initialState) { return ",\"historyItem\":{\"initialState\":" + initialState + ",\"steps\":[]}"; }

	/// <summary>A saved board (State.toJSON's form): scores, whose turn, round, arena, winner (-1 none).</summary>
	public static string state(int score0, int score1, int current, int round, int level = 201, int winner = -1) {
		return "{" + (winner == -1 ? "" : "\"winnerNumber\":" + winner + ",") + "\"moonsterPositions\":[\"(0, 0, 0)\",\"(0, 0, 0)\"],\"moonsterAngles\":[0,0],\"moonsterScores\":[" + score0 + "," + score1
			+ "],\"moonsterPulls\":[3,3],\"gemsAvialability\":[],\"gemsQuantity\":[],\"extraPullAvailability\":[],\"round\":" + round + ",\"levelNumber\":" + level + ",\"gameCounter\":3,\"currentPlayerNumber\":" + current + ",\"boostsLeft\":3,\"isPostAi\":false,\"remainingTheftTime\":-1,\"mutliplier\":1}";
	}

	/// <summary>The scene's objects: screen, header, both players' panels, turn summary, win background, profile bar, banner, buttons.</summary>
	public static void build() {
		GameObject camera = GameObject.FindGameObjectWithTag("MainCamera");
		camera.AddComponent<tk2dCamera>();
		GameObject scene = new GameObject("ComparisonScene");
		scene.SetActive(false);
		Transform root = scene.transform;
		// First, so its Start brings the GameHistory that the panels' Start looks up.
		make(root, "ComparisonScreen", typeof(ComparisonScreen));
		make(root, "Header", S);
		make(root, "HeaderText", T);
		make(root, "ShareButton");
		make(root, "Spinner");
		make(make(root, "FinishLineBanner", S).transform, "Text", T);
		Transform players = make(root, "Players").transform;
		user(players, true);
		user(players, false);

		GameObject summary = make(root, "TurnSummary", typeof(TurnSummary));
		foreach (string item in new[] { "GemCollectedItem", "GemStolenItem" }) {
			Transform t = make(summary.transform, item, S).transform;
			make(make(t, "Rays", S).transform, "Number", T);
			make(t, "Highlight", S);
			make(t, "Label", T);
			foreach (string m in item == "GemStolenItem" ? new[] { "StealingMoonster", "VictimMoonster" } : new[] { "CollectorMoonster" }) moonster(t, m);
		}
		GameObject win = make(root, "WinBackground", typeof(WinBackground));
		foreach (string side in new[] { "Left", "Right" }) {
			make(win.transform, "WinBackground" + side, S);
			make(win.transform, "Edge" + side, S);
			Transform counter = make(make(win.transform, "ScoreBackground" + side, S).transform, "MatchCounter", S).transform;
			make(counter, "MatchCounterFront", S);
			make(counter, "MatchCounterLabel0", T);
			make(counter, "MatchCounterLabel1", T);
		}
		make(win.transform, "vs", T);
		GameObject bar = make(root, "UserProfileBar", S);
		foreach (string label in new[] { "CoinsLabel", "RankLabel", "XpLabel", "LevelLabel" }) make(bar.transform, label, T);
		foreach (string sprite in new[] { "XpBar", "XpRays", "CoinsRays", "RankRays" }) make(bar.transform, sprite, S);
		make(bar.transform, "XpFiller", typeof(tk2dSlicedSprite));
		bar.AddComponent<UserProfileBar>();
		GameObject banner = make(root, "MessageBanner", S);
		make(banner.transform, "Text", T);
		make(make(banner.transform, "MessageHolder").transform, "PrizeIcon", S);
		banner.AddComponent<MessageBanner>();
		make(root, "BottomMiddle");

		make(make(root, "ActionButton", U, typeof(ActionButton)).transform, "Label", S, T);
		GameObject back = make(root, "BackButton", U, typeof(BoxCollider));
		make(make(back.transform, "ButtonGraphic", S).transform, "Icon", S);
		back.AddComponent<BackButton>();
		scene.SetActive(true);
	}

	// A player's panel, as ComparisonUser.Start finds its parts.
	static void user(Transform players, bool loggedIn) {
		Transform u = make(players, loggedIn ? "Me" : "Rival").transform;
		Transform newBar = make(u, "NewBar", S).transform;
		make(make(newBar, "GemFillerBack", S).transform, "GemFillerFront", typeof(tk2dSlicedSprite), typeof(BoxCollider));
		make(newBar, "GemBarFront", S);
		make(make(newBar, "StarBackground", S).transform, "Star", S);
		moonster(u, "UIMoonster");
		make(u, "Score", T);
		make(u, "Name", T);
		Transform background = make(u, "UserBackground", S).transform;
		make(background, "PlaceHolder", S);
		make(make(background, "UserLevelBackground", S).transform, "UserLevelLabel", T);
		make(u, "LeaderBadge", S);
		make(u, "Crown", S);
		make(u, "Light", S);
		u.gameObject.AddComponent<ComparisonUser>().reservedForLoggedInPlayer = loggedIn;
	}

	static void moonster(Transform parent, string name) {
		GameObject m = make(parent, name, S);
		make(m.transform, "Texture", S);
		make(m.transform, "Face", S);
		m.AddComponent<MoonsterAppearance>();
	}

	static GameObject make(Transform parent, string name, params Type[] types) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		foreach (Type t in types) go.AddComponent(t);
		return go;
	}
}
