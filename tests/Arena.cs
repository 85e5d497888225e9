using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// An arena Level as the arena's code looks it up (by name, tag, type and children), and the
/// player's part in it. Reused by the turn, powerup and tutorial tests.
/// </summary>
public static class Arena {
	/// <summary>The session of the arena tests: the logged-in player (Config: player 1) against a rival.</summary>
	public const string sessionId = "session-1";

	/// <summary>A returning player at the session list with the server's settings; each "Level..." load gets the arena's objects.</summary>
	public static void start(Play play, string settings = "") {
		PlayerPrefs.SetString("myMoonsterAppearance", "{\"textureName\":\"texture_01_inca\"}");
		PlayerPrefs.SetInt("current_tutorial_level", 3);
		PlayerPrefs.SetString("facebookConnected", "true");
		PlayerPrefs.SetString("pushPermissionRequested", "true");
		play.boot();
		Engine.levelLoading += level => { if (level.StartsWith("Level")) build(); };
		play.page("{\"what\":\"economySettings\",\"data\":{\"showDailyReward\":false" + settings + "," + ((TextAsset)Resources.Load("localEconomySettings")).text.Substring(1) + "}");
	}

	/// <summary>A sessionState message; extra is more of its data (historyItem, finalState) as JSON members.</summary>
	public static string session(int localPlayer, string extra = "") {
		string participant = "{{\"userId\":\"user-{0}\",\"playerNumber\":{0},\"isCurrentPlayer\":{1},\"matchScore\":0,\"currentLevel\":1,\"user\":{{\"nickname\":\"Player {0}\"}}}}";
		return "{\"what\":\"sessionState\",\"data\":{\"sessionId\":\"" + sessionId + "\",\"sessionType\":\"async\",\"gameCounter\":1,\"participants\":["
			+ string.Format(participant, 0, localPlayer == 0 ? "true" : "false") + "," + string.Format(participant, 1, localPlayer == 1 ? "true" : "false") + "]" + extra + "}}";
	}

	/// <summary>The page opens the session (GameHistory reads it), then its arena level loads and the turn starts.</summary>
	public static ReplayManager enter(Play play, string sessionState, string level = "Level201") {
		ReplayManager replayManager = Object.Instantiate(Resources.Load("GameHistory") as GameObject).GetComponent<ReplayManager>();
		Engine.frame();
		play.page(sessionState);
		Engine.frames(2);
		Application.LoadLevel(level);
		Engine.frames(3);
		return replayManager;
	}

	/// <summary>Builds the arena's objects: cameras, loader graphic, HUD, overview, redo button, playground with three gems, an extra pull, a finish line and two moonsters, turn logic.</summary>
	public static void build() {
		GameObject camera = GameObject.FindGameObjectWithTag("MainCamera") ?? obj("Main Camera", null, typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(0, 0, -10);
		camera.AddComponent<tk2dCamera>();
		camera.AddComponent<tk2dSprite>();
		camera.AddComponent<CameraShake>();
		ZoomAndPan zoom = camera.AddComponent<ZoomAndPan>();
		zoom.initialZoom = zoom.maxZoom = 1;
		zoom.minZoom = 0.25f;
		zoom.minPlayZoom = 0.5f;

		GameObject scene = new GameObject("Arena");
		scene.SetActive(false);
		obj("TopLeft", obj("hudCamera", scene.transform, typeof(tk2dCamera)).transform);
		obj("LoaderGraphic", scene.transform, typeof(tk2dSprite));
		obj("HudManager", scene.transform, typeof(HudManager));
		obj("Overview", scene.transform, typeof(OverviewLayer)).GetComponent<OverviewLayer>().overviewZoom = 0.5f;
		obj("ActionButton", scene.transform, typeof(tk2dUIItem), typeof(FenralinButton));
		obj("ButtonPriceLabel", obj("ButtonGraphic", obj("SpinAgainButton", scene.transform, typeof(tk2dUIItem), typeof(FenralinButton)).transform).transform, typeof(tk2dTextMesh));
		GameObject redo = obj("RedoBuyButton", scene.transform, typeof(tk2dUIItem), typeof(RedoBuyButton));
		obj("PriceLabel", redo.transform, typeof(tk2dTextMesh));
		obj("RedoFinger", redo.transform, typeof(tk2dSprite));
		tk2dSpriteAnimator border = obj("AnimatedBorder", redo.transform, typeof(tk2dSpriteAnimator)).GetComponent<tk2dSpriteAnimator>();
		border.DefaultClipId = border.GetClipIdByName("redoBorder");
		border.DefaultClip.frames = new tk2dSpriteAnimationFrame[30];
		obj("RedoScreen", scene.transform, typeof(tk2dSprite), typeof(RedoScreen));

		Transform playground = obj("Playground", scene.transform).transform;
		Transform gems = obj("Gems", playground).transform;
		for (int i = 0; i < 3; i++) gem(gems, new Vector3(0, 150 + 100 * i, 0));
		GameObject extraPull = obj("ExtraPull", playground, typeof(SphereCollider), typeof(tk2dSpriteAnimator), typeof(tk2dSprite), typeof(ExtraPull));
		extraPull.transform.localPosition = new Vector3(0, -200, 0);
		extraPull.GetComponent<ExtraPull>().pickupSound = new AudioClip[1];
		Transform finish = obj("FinishLine", playground, typeof(BoxCollider)).transform;
		finish.localPosition = new Vector3(0, 600, 0);
		obj("Gate", finish, typeof(tk2dSprite), typeof(BoxCollider));
		Transform label = obj("Label", finish, typeof(tk2dTextMesh)).transform;
		obj("StarLeft", label, typeof(tk2dSprite));
		obj("StarRight", label, typeof(tk2dSprite));
		finish.gameObject.AddComponent<FinishLine>();
		moonster(playground, 0, new Vector3(-200, 0, -1));
		moonster(playground, 1, new Vector3(200, 0, -1));
		obj("TurnLogic", scene.transform, typeof(TurnLogic), typeof(EndTurnLogic));
		scene.SetActive(true);
	}

	/// <summary>A level gem ("gem_1"; each turn start makes it worth 1, or 10 by Config.jackpotChance), collected by OnTriggerEnter.</summary>
	static Gem gem(Transform parent, Vector3 position) {
		GameObject go = obj("Gem", parent, typeof(SphereCollider), typeof(tk2dSpriteAnimator), typeof(tk2dSprite));
		go.transform.localPosition = position;
		go.GetComponent<tk2dSprite>().SetSprite("gem_1");
		Gem gem = go.AddComponent<Gem>();
		gem.gemSounds = gem.jackpotSounds = new AudioClip[1];
		return gem;
	}

	/// <summary>A player's group: the moonster (tail, circles, shadow, magnet) and its pull bar with three cells.</summary>
	static void moonster(Transform playground, int playerNumber, Vector3 position) {
		Transform group = obj("Player" + (playerNumber + 1), playground).transform;
		GameObject body = obj("Moonster", group, typeof(SphereCollider), typeof(Rigidbody), typeof(tk2dSprite), typeof(tk2dSpriteAnimator), typeof(MoonsterAppearance), typeof(ReplayRecorder), typeof(ReplayPlayer), typeof(MineDeployer));
		body.transform.localPosition = position;
		body.rigidbody.drag = 5;
		Transform tail = obj("Tail", body.transform, typeof(tk2dSprite)).transform;
		obj("TailCircles", tail, typeof(tk2dSprite));
		obj("shadow", tail, typeof(tk2dSprite));
		obj("Magnet", body.transform, typeof(SphereCollider), typeof(tk2dSprite), typeof(Magnet));
		DragToMove drag = body.AddComponent<DragToMove>();
		drag.maxTailWidth = 200;
		drag.forceFactor = 50;
		drag.TouchTolerance = 80;
		drag.minimalVelocity = 1;
		drag.slowThreshold = 20;
		Moonster moonster = body.AddComponent<Moonster>();
		moonster.playerNumber = playerNumber;
		moonster.pullSounds = moonster.excitedSounds = moonster.bumpSounds = moonster.hitShieldSounds = new AudioClip[1];
		moonster.boostIntensity = 10;

		GameObject bar = obj("PullBar", group, typeof(tk2dSprite), typeof(TrackingHud), typeof(PullBar));
		obj("PullBarFiller", bar.transform, typeof(tk2dSprite), typeof(TrackingHud));
		obj("PullBarFront", bar.transform, typeof(tk2dSprite));
		for (int i = 1; i <= 3; i++) obj("PullIndicator" + i, bar.transform, typeof(tk2dSprite), typeof(tk2dSpriteAnimator), typeof(TrackingHud), typeof(PullIndicator)).GetComponent<PullIndicator>().index = i;
	}

	/// <summary>A child object with components, added in order once it hangs in the tree.</summary>
	public static GameObject obj(string name, Transform parent, params Type[] types) {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		foreach (Type t in types) go.AddComponent(t);
		return go;
	}

	/// <summary>The moonster of a player number.</summary>
	public static Moonster moonster(int playerNumber) {
		foreach (Moonster m in Object.FindObjectsOfType<Moonster>()) if (m.playerNumber == playerNumber) return m;
		return null;
	}

	/// <summary>Presses PLAY on the overview, as the player does before the first pull.</summary>
	public static void play() {
		Engine.run(0.3f);
		GameObject.Find("ActionButton").GetComponent<tk2dUIItem>().simulateClick();
		Engine.run(0.3f);
	}

	/// <summary>Presses the current moonster, drags its tail by the offset (screen pixels), lets go and waits till everything rests.</summary>
	public static void pull(Vector2 offset) {
		launch(offset);
		rest();
	}

	/// <summary>Drags the current moonster's tail by the offset and lets go, a frame before the moonster is off.</summary>
	public static void launch(Vector2 offset) {
		Vector3 at = Camera.main.WorldToScreenPoint(Moonster.getCurrentPlayer().transform.position);
		Engine.setMouse(at, true);
		Engine.frame();
		Engine.setMouse(at + (Vector3)offset, true);
		Engine.frames(2);
		Engine.setMouse(at + (Vector3)offset, false);
		Engine.frame();
	}

	/// <summary>Runs frames until no moonster moves (at most 10 s).</summary>
	public static void rest() {
		Engine.frames(3);
		for (int i = 0; i < 500 && Array.Exists(Object.FindObjectsOfType<Moonster>(), m => m.moving); i++) Engine.frame();
	}

	/// <summary>The moonster enters a trigger (gem, extra pull, finish line): the trigger's scripts hear it, as from the physics.</summary>
	public static void touch(Component trigger, Moonster moonster) {
		foreach (MonoBehaviour script in trigger.GetComponents<MonoBehaviour>()) Engine.send(script, "OnTriggerEnter", moonster.collider);
	}

	/// <summary>Two bodies hit each other: the scripts of both hear it, as from the physics.</summary>
	public static void collide(Component a, Component b) {
		foreach (MonoBehaviour script in a.GetComponents<MonoBehaviour>()) Engine.send(script, "OnCollisionEnter", new Collision(b.collider));
		foreach (MonoBehaviour script in b.GetComponents<MonoBehaviour>()) Engine.send(script, "OnCollisionEnter", new Collision(a.collider));
	}

	/// <summary>A saved board (State JSON, as finalState) with these scores and full pulls, the given player to move, in Level201.</summary>
	public static string state(int currentPlayer, int score0, int score1) {
		return "{\"moonsterScores\":[" + score0 + "," + score1 + "],\"moonsterPulls\":[3,3],\"moonsterAngles\":[0,0],\"gemsAvialability\":[],\"gemsQuantity\":[],\"extraPullAvailability\":[],\"currentPlayerNumber\":" + currentPlayer + ",\"round\":1,\"levelNumber\":201,\"mutliplier\":1}";
	}
}
