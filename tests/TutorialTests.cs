using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J11: a tutorial level: the coach's chapter judges the pull, its sayings advance, and the end of
// the level saves the progress and goes on to Comparison; the scripted rival move of the replay
// level.
public class TutorialTests {
	/// <summary>
	/// A tutorial level as its code looks it up: the arena's objects without the turn logic, the
	/// playground at the root, the player (0, the current one, with one move) and the target
	/// moonster, a jackpot gem, and the tutorial logic.
	/// </summary>
	static void tutorialScene(string level) {
		if (!level.StartsWith("Tutorial")) return;
		Arena.build();
		Object.DestroyImmediate(GameObject.Find("TurnLogic"));
		GameObject.Find("Playground").transform.parent = null;
		GameObject.Find("hudCamera").AddComponent<Camera>();
		// The player's look is loaded at once in the tutorial: the moonsters get a texture and a face.
		foreach (Moonster m in Object.FindObjectsOfType<Moonster>()) {
			Arena.obj("Texture", m.transform, typeof(tk2dSprite));
			Arena.obj("Face", m.transform, typeof(tk2dSprite));
			Object.DestroyImmediate(m.GetComponent<MoonsterAppearance>());
			m.gameObject.AddComponent<MoonsterAppearance>();
		}
		Moonster player = Arena.moonster(0);
		player.transform.parent.name = "Tutorial_Player";
		Arena.moonster(1).transform.parent.name = "Target_Moonster";
		player.tag = "CurrentPlayer";
		player.isCurrentPlayer = true;
		player._remainingPulls = 1;
		GameObject jackpot = GameObject.Find("Gem");
		jackpot.name = "Jackpot";
		jackpot.transform.localPosition = new Vector3(-100, 75, 0);
		jackpot.GetComponent<tk2dSprite>().SetSprite("gem_10");
		TutorialLogic logic = Arena.obj("TutorialLogic", null, level.EndsWith("Replay") ? new[] { typeof(TutorialReplay) } : new Type[0]).AddComponent<TutorialLogic>();
		logic.allowNotStashing = true;
		logic.quantityToComplete = 5;
	}

	/// <summary>The jackpot chapter's coach: a saying, an instruction and its fail feedback.</summary>
	static MoonsterCoach coach(bool preWin = false) {
		GameObject go = new GameObject("MoonsterCoach" + Application.loadedLevelName + ".1.jackpots");
		go.SetActive(false);
		GameObject look = Arena.obj("Appearance", go.transform, typeof(tk2dSprite), typeof(SphereCollider));
		Arena.obj("Texture", look.transform, typeof(tk2dSprite));
		Arena.obj("Face", look.transform, typeof(tk2dSprite));
		look.AddComponent<MoonsterAppearance>();
		GameObject bubble = Arena.obj("BubbleBackground", go.transform, typeof(tk2dSprite), typeof(FitToText));
		Arena.obj("Text", bubble.transform, typeof(tk2dTextMesh));
		Arena.obj("Background", go.transform, typeof(tk2dSprite));
		foreach (string name in new[] { "Saying1", "SayingI2", "SayingF" }) {
			MoonsterCoachSaying saying = Arena.obj(name, go.transform).AddComponent<MoonsterCoachSaying>();
			saying.saying = name + " <playerScore>";
			saying.type = name == "Saying1" ? SayingTypes.Normal : name == "SayingI2" ? SayingTypes.Instruction : SayingTypes.FailFeedback;
		}
		MoonsterCoach coach = go.AddComponent<MoonsterCoach>();
		coach.delayBetweenSayings = 0.5f;
		TutorialChapterJackpots chapter = go.AddComponent<TutorialChapterJackpots>();
		chapter.nextChapterName = "2.sundrops";
		chapter.preWin = preWin;
		go.SetActive(true);
		return coach;
	}

	/// <summary>A new player at tutorial level 1 plays it: the level loads, a tap and the timer take the coach through its sayings (noted in said).</summary>
	static MoonsterCoach tutorial(Play play, List<string> said) {
		PlayerPrefs.SetInt("current_tutorial_level", 1);
		enter(play, "Tutorial1");
		MoonsterCoach coach = TutorialTests.coach();
		EventManager.subscribe("coachSaying", (Action<MoonsterCoachSaying>)(saying => said.Add(saying.name)), coach);
		Engine.run(0.1f);
		Assert.Equal("Saying1 0", coach.GetComponentInChildren<tk2dTextMesh>().text);
		tap(new Vector3(10, 10, 0));
		Engine.run(0.6f);
		Assert.Equal(new[] { "Saying1", "SayingI2" }, said);
		Assert.True(coach.isHidden);
		return coach;
	}

	/// <summary>A new player boots and the tutorial level loads.</summary>
	static void enter(Play play, string level) {
		PlayerPrefs.SetString("myMoonsterAppearance", "{\"textureName\":\"texture_01_inca\"}");
		play.boot();
		// Without its scene, the Comparison screen the boot goes to cannot be told apart: not the tutorial's.
		play.errors.Clear();
		Engine.levelLoading += tutorialScene;
		Application.LoadLevel(level);
		Engine.frames(2);
	}

	static void tap(Vector3 at) {
		Engine.setMouse(at, true);
		Engine.frame();
		Engine.setMouse(at, false);
		Engine.frame();
	}

	/// <summary>The player drags the tail by the offset and lets go; the moonster takes the jackpot on its way if told to, and comes to rest.</summary>
	static void pull(Vector2 offset, bool takesJackpot = false) {
		Moonster me = Arena.moonster(0);
		Vector3 at = Camera.main.WorldToScreenPoint(me.transform.position);
		Engine.setMouse(at, true);
		Engine.frame();
		Engine.setMouse(at + (Vector3)offset, true);
		Engine.frames(2);
		Engine.setMouse(at + (Vector3)offset, false);
		Engine.frames(3);
		if (takesJackpot) Arena.touch(GameObject.Find("Jackpot").GetComponent<Gem>(), me);
		Arena.rest();
	}

	static bool analytics(Play play, string eventName) { return play.logs.Exists(line => line.StartsWith("Sending design event: " + eventName)); }

	[Fact]
	public void aPullThatTakesTheJackpotPassesTheChapterAndTheLastMoveEndsTheLevel() {
		using (Play play = new Play()) {
			MoonsterCoach coach = tutorial(play, new List<string>());
			pull(new Vector2(-120, -90), true);
			Assert.True(analytics(play, "tutorial:2:chapter1:finished:success"));
			Assert.Contains("Unable to find prefab TutorialChapters/MoonsterCoachTutorial1.2.sundrops", play.logs);
			Assert.False(coach);
			Assert.Empty(play.errors);
			Engine.run(4);
			Assert.Equal(2, PlayerPrefs.GetInt("current_tutorial_level"));
			Assert.Equal(10, PlayerPrefs.GetInt("tutorialPlayerGems"));
			Assert.Equal("preReplay", PlayerPrefs.GetString("tutorialPhase"));
			Assert.Equal("Comparison", play.levels.Last());
		}
	}

	[Theory]
	[InlineData(120, 90, "Reverse")]
	[InlineData(90, -120, "Off")]
	[InlineData(-40, -30, "Weak")]
	[InlineData(-120, -90, "Inaccurate")]
	public void aPullThatMissesTheJackpotIsJudgedShowsItsFailFeedbackAndIsRedone(float x, float y, string reason) {
		using (Play play = new Play()) {
			List<string> said = new List<string>();
			MoonsterCoach coach = tutorial(play, said);
			Moonster me = Arena.moonster(0);
			Vector3 start = me.transform.position;
			pull(new Vector2(x, y));
			Assert.True(analytics(play, "tutorial:2:chapter1:fail:" + reason));
			Assert.True(Object.FindObjectOfType<RedoBuyButton>().GetComponent<tk2dUIItem>().simulateClick());
			Engine.run(2);
			Assert.Equal(start, me.transform.position);
			Assert.Equal(1, me.remainingPulls);
			// The fail feedback, then the instruction again.
			Assert.Equal(new[] { "Saying1", "SayingI2", "SayingF", "SayingI2" }, said);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void aPlayerAlreadyAtTheWinThresholdPassesTheJackpotChapterAtOnceAndIsToldToEndTheTurn() {
		using (Play play = new Play()) {
			enter(play, "Tutorial0");
			Arena.moonster(0).setQuantity(50);
			coach(true);
			Engine.frames(2);
			Assert.True(analytics(play, "tutorial:1:chapter1:finished:skipped"));
			Assert.Contains("Unable to find prefab TutorialChapters/MoonsterCoachTutorial0.4.endTurn", play.logs);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void theJackpotNoteTakesBackItsLightBoxStaysHiddenWhenHiddenBeforeItShowsAndIsNotMadeTwice() {
		using (Play play = new Play()) {
			MoonsterCoach coach = tutorial(play, new List<string>());
			GameObject jackpot = GameObject.Find("Jackpot");
			Transform gems = jackpot.transform.parent;
			Annotation note = AnnotationManager.getAnnotation(jackpot, gems, AnnotationTypes.Jackpot);
			Assert.True(note.isShowing && note.renderer.enabled);
			// The light box brings the jackpot (at z 0) a unit forward and puts it back.
			coach.showLightBox();
			Assert.Equal(-1, jackpot.transform.position.z);
			coach.hideLightBox();
			Assert.Equal(0, jackpot.transform.position.z);
			// A second type of note on the same parent is made once.
			Annotation other = AnnotationManager.getAnnotation(jackpot, gems, AnnotationTypes.Pullbar);
			Assert.Same(other, AnnotationManager.getAnnotation(jackpot, gems, AnnotationTypes.Pullbar));
			Assert.Equal(2, gems.GetComponentsInChildren<Annotation>().Length);
			// Hidden (hideOverlay) during the short wait of an animated show, the note stays hidden.
			note.hide();
			note.show("JACKPOT=10 GEMS", Color.white, true);
			Engine.frame();
			EventManager.trigger("hideOverlay");
			Engine.run(0.5f);
			Assert.False(note.renderer.enabled);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void theReplayLevelPlaysTheRivalsScriptedMoveThenGoesToComparison() {
		using (Play play = new Play()) {
			PlayerPrefs.SetInt("current_tutorial_level", 1);
			PlayerPrefs.SetInt("tutorialPlayerGems", 5);
			enter(play, "Tutorial1Replay");
			Moonster rival = Arena.moonster(1);
			Engine.run(1);
			Assert.True(rival.isCurrentPlayer && rival.transform.position.x < 150, "the rival makes its move");
			// The player's gems carry over; the rival's score is made from them.
			Assert.Equal(new[] { 5, 10 }, Object.FindObjectOfType<ReplayManager>().currentState.moonsterScores);
			Assert.Empty(play.errors);
			Engine.run(4);
			Assert.Equal("preTurn", PlayerPrefs.GetString("tutorialPhase"));
			Assert.Equal("Comparison", play.levels.Last());
		}
	}
}
