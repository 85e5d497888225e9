/*
 * Drives the Comparison screen between turns through a simulated page. Each test starts a Play
 * harness, opens a session by sending page JSON built with the Comparison helpers, and advances
 * the engine by frames or seconds. It then checks the loaded levels, the ReplayManager's state,
 * the screen's state name and the action button. The static properties look up live scene objects
 * on every read, so they are only meaningful after the frames that create those objects. The last
 * two tests call State and TurnLogic directly instead of going through the page.
 */
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J5, J6: a session opened from the page, and the Comparison screen between turns.
public class SessionTests {
	/// <summary>
	/// Each read searches the scene again, so a property read before the Comparison scene has
	/// loaded yields null and the assertion that uses it throws.
	/// </summary>
	static ComparisonScreen screen { get { return Object.FindObjectOfType<ComparisonScreen>(); } }
	static ActionButton button { get { return Object.FindObjectOfType<ActionButton>(); } }
	static ReplayManager replayManager { get { return Object.FindObjectOfType<ReplayManager>(); } }
	/// <summary>
	/// Finds the object by name on every read, so a scene without a HeaderText object fails here
	/// with a NullReferenceException rather than a failed assertion.
	/// </summary>
	static string header { get { return GameObject.Find("HeaderText").GetComponent<tk2dTextMesh>().text; } }

	/// <summary>
	/// Fails the test if simulateClick returns false, then runs the engine for the given seconds so
	/// the transition the click starts can finish before anything is checked.
	/// </summary>
	static void click(Component item, float seconds) {
		Assert.True(item.GetComponent<tk2dUIItem>().simulateClick());
		Engine.run(seconds);
	}

	static int score(int playerNumber) {
		// Array.Find returns null when no ComparisonUser has that player number, so a missing
		// panel surfaces as a NullReferenceException on currentScore.
		return System.Array.Find(Object.FindObjectsOfType<ComparisonUser>(), u => u.playerNumber == playerNumber).currentScore;
	}

	// The machine has no network: only the players' pictures fail.
	static void noErrors(Play play) {
		// Assert.All passes on an empty list, so a run with no errors passes, and any error not
		// about a picture fails.
		Assert.All(play.errors, e => Assert.StartsWith("Error getting image for user", e));
	}

	/// <summary>
	/// Covers both routes to the session: with Comparison already showing, and with LevelUp
	/// showing, in which case selecting a session returns to Comparison.
	/// </summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void aSessionChosenInThePageOpensOnComparison(bool onComparison) {
		using (Play play = new Play()) {
			Comparison.start(play);
			// Puts another scene on screen so the page's selection arrives while the player is
			// away from Comparison.
			if (!onComparison) Application.LoadLevel("LevelUp");
			Engine.frames(2);
			play.page(Comparison.session());
			Engine.frames(3);
			// The second case records the extra LevelUp visit and a fresh load of Comparison after
			// it.
			Assert.Equal(onComparison ? new[] { "Loader", "Comparison" } : new[] { "Loader", "Comparison", "LevelUp", "Comparison" }, play.levels);
			Assert.True(replayManager.inSession);
			Assert.Equal(Comparison.sessionId, replayManager.currentSessionId);
			// The rival's panel shows the participant's level.
			Assert.Equal("2", GameObject.Find("Rival").transform.Find("UserBackground/UserLevelBackground/UserLevelLabel").GetComponent<tk2dTextMesh>().text);
			Assert.False(WebViewObject.isViewVisible());
			// The page is told exactly once that the selection was handled.
			Assert.Single(play.sent("sessionSelectionDone"));
			Assert.Equal("preTurn:noPreviousTurns", screen.currentStateName);
			Assert.Equal("PLAY", button.buttonText.text);
			Assert.True(button.isEnabled);
			noErrors(play);
		}
	}

	/// <summary>
	/// Three sources for the board: no finalState gives a default board (level -1, ROUND 1, scores
	/// 0 and 0); a finalState gives that state (14 and 9, ROUND 2, level 201); a saved AI end state
	/// takes precedence over the finalState (30 and 9, ROUND 3, level 202).
	/// </summary>
	[Theory]
	[InlineData(false, false, -1, "ROUND 1", 0, 0)]
	[InlineData(true, false, 201, "ROUND 2", 14, 9)]
	[InlineData(true, true, 202, "ROUND 3", 30, 9)]
	public void theBoardIsTheSavedAiEndStateTheFinalStateOrANewOne(bool final, bool aiEnd, int level, string round, int score0, int score1) {
		using (Play play = new Play()) {
			Comparison.start(play);
			// The key carries the session id, so the saved AI end state only applies to this
			// session.
			if (aiEnd) PlayerPrefs.SetString("aiEndStateInSession_" + Comparison.sessionId, Comparison.state(30, 9, 1, 3, 202));
			play.page(Comparison.session(final ? ",\"finalState\":" + Comparison.state(14, 9, 1, 2) : ""));
			Engine.frames(3);
			// isDefault is expected true only in the case where the session carried no finalState.
			Assert.Equal(!final, replayManager.currentState.isDefault);
			Assert.Equal(1, replayManager.currentState.currentPlayerNumber);
			Assert.Equal(level, replayManager.levelNumber);
			Assert.Equal(round, header);
			Assert.Equal(score0, score(0));
			Assert.Equal(score1, score(1));
			Assert.StartsWith("preTurn", screen.currentStateName);
		}
	}

	[Fact]
	public void theRecapSumsUpTheRivalsTurnThenPlayLoadsTheArena() {
		using (Play play = new Play()) {
			Comparison.start(play);
			// The rival (0) took 8: 5 gems collected and 3 stolen from the player.
			play.page(Comparison.session(Comparison.history(Comparison.state(10, 20, 0, 2)) + ",\"finalState\":" + Comparison.state(18, 17, 1, 2)));
			Engine.frames(3);
			Assert.Equal("preReplay", screen.currentStateName);
			Assert.Equal("RECAP", button.buttonText.text);
			// Five seconds lets the recap play through before the summary is read.
			click(button, 5);
			Transform summary = Object.FindObjectOfType<TurnSummary>().transform;
			Assert.Equal("5", summary.Find("GemCollectedItem/Rays/Number").GetComponent<tk2dTextMesh>().text);
			Assert.Equal("3", summary.Find("GemStolenItem/Rays/Number").GetComponent<tk2dTextMesh>().text);
			// After the recap the panels show the finalState's scores, not the history's.
			Assert.Equal(18, score(0));
			Assert.Equal(17, score(1));
			Assert.Equal("preTurn:watchedRecapNow", screen.currentStateName);
			Assert.Equal("PLAY", button.buttonText.text);
			click(button, 0.1f);
			// PLAY loads the arena level, which is the last entry in the level history.
			Assert.Equal("Level201", play.levels[play.levels.Count - 1]);
			noErrors(play);
		}
	}

	/// <summary>
	/// Winner 0 is the rival and gets 1000 coins; winner 1 is the logged-in player and gets 2500.
	/// Only the rival's turn needs the RECAP button.
	/// </summary>
	[Theory]
	[InlineData(0, 1000, "GAME #3", "preTurn:watchedReplayPreviously")]
	[InlineData(1, 2500, "GAME #4", "postRematch")]
	public void aWinPlaysTheWinSequenceThenARematchStartsANewBoard(int winner, int reward, string game, string rematch) {
		using (Play play = new Play()) {
			Comparison.start(play);
			// The winner's turn reached the finish line (100 gems): the rival's is recapped, the player's own sums up at once.
			int[] before = winner == 0 ? new[] { 80, 40 } : new[] { 40, 80 };
			// The final state puts the winner at 100, hands the turn to the loser (1 - winner),
			// and numbers the round 5 + winner.
			play.page(Comparison.session(Comparison.history(Comparison.state(before[0], before[1], winner, 5))
				+ ",\"finalState\":" + Comparison.state(winner == 0 ? 100 : 40, winner == 1 ? 100 : 40, 1 - winner, 5 + winner, 201, winner)));
			Engine.frames(3);
			// The rival's winning turn is played after a RECAP click; the player's own summary
			// starts without a click, so time is simply run.
			if (winner == 0) click(button, 12);
			else Engine.run(12);
			Assert.Equal(winner, Object.FindObjectOfType<Config>().winnerPlayerNumber);
			Assert.Equal("preWinSequence", screen.currentStateName);
			// Exactly one gainedCoins message is sent, and its data is the reward.
			Assert.Contains("\"data\":" + reward + "}", Assert.Single(play.sent("gainedCoins")));
			Assert.Equal("NEXT", button.buttonText.text);
			click(button, 4);
			// The page counted the rival's win already (2 to 1), not yet the player's.
			Assert.Equal(game, header);
			Assert.Equal("REMATCH", button.buttonText.text);
			click(button, 0.5f);
			// The rematch reloads Comparison without passing through Loader again.
			Assert.Equal(new[] { "Loader", "Comparison", "Comparison" }, play.levels);
			Assert.True(replayManager.currentState.isDefault);
			Assert.Equal(-1, replayManager.levelNumber);
			Assert.Equal("ROUND 1", header);
			// The loser moves first in the new game.
			Assert.Equal(rematch, screen.currentStateName);
			noErrors(play);
		}
	}

	/// <summary>
	/// Back leaves the session by the on-screen button or the Escape key. Pass-and-play sends
	/// onDeselectPassAndPlay and keeps both the session and the screen state, while the other cases
	/// send deselectSession and reset the screen to uninitialized.
	/// </summary>
	[Theory]
	[InlineData("preTurn:noPreviousTurns", false, "deselectSession")]
	[InlineData("preTurn:noPreviousTurns", true, "deselectSession")]
	[InlineData("passAndPlay", false, "onDeselectPassAndPlay")]
	[InlineData("postTurn", false, "deselectSession")]
	public void backReturnsToTheSessionList(string state, bool backKey, string sent) {
		using (Play play = new Play()) {
			Comparison.start(play);
			// postTurn: the player's own turn (6 gems) has been sent; the rival is next.
			play.page(Comparison.session(state == "passAndPlay" ? ",\"passAndPlay\":true" : state != "postTurn" ? ""
				: Comparison.history(Comparison.state(0, 0, 1, 1)) + ",\"finalState\":" + Comparison.state(0, 6, 0, 1)));
			Engine.run(4);
			Assert.Equal(state, screen.currentStateName);
			// In postTurn the button is disabled because the turn has already been sent.
			Assert.Equal(state != "postTurn", button.isEnabled);
			if (backKey) {
				// Escape is held for one frame and released on the next, so exactly one press is
				// seen.
				Engine.setKey(KeyCode.Escape, true);
				Engine.frame();
				Engine.setKey(KeyCode.Escape, false);
				Engine.frame();
			} else click(Object.FindObjectOfType<BackButton>(), 0.1f);
			Assert.Single(play.sent(sent));
			Assert.Equal(sent == "deselectSession", !replayManager.inSession);
			Assert.Equal(sent == "deselectSession" ? "uninitialized" : state, screen.currentStateName);
			noErrors(play);
		}
	}

	/// <summary>
	/// The first session is led by player 1 (0 to 50) and the second by player 0 (30 to 5), so a
	/// badge left over from the first session would show on the wrong panel.
	/// </summary>
	[Fact]
	public void theNextSessionOnTheSameScreenShowsItsOwnLeader() {
		using (Play play = new Play()) {
			Comparison.start(play);
			play.page(Comparison.session(",\"finalState\":" + Comparison.state(0, 50, 1, 2)));
			Engine.run(1);
			click(Object.FindObjectOfType<BackButton>(), 0.1f);
			play.page(Comparison.session(",\"finalState\":" + Comparison.state(30, 5, 1, 2)));
			Engine.run(1);
			foreach (ComparisonUser user in Object.FindObjectsOfType<ComparisonUser>())
				Assert.Equal(user.playerNumber == 0, user.transform.Find("LeaderBadge").gameObject.activeSelf);
		}
	}

	/// <summary>
	/// Round-trips a board through stringify, JSON parsing and load, once with winner 1 and once
	/// with -1, using fractional coordinates and mixed array values.
	/// </summary>
	[Theory]
	[InlineData(1)]
	[InlineData(-1)]
	public void aSavedBoardLoadsBackTheSame(int winner) {
		using (Play play = new Play()) {
			Comparison.start(play);
			State saved = State.createState();
			saved.winnerNumber = winner;
			saved.moonsterPositions = new[] { new Vector3(-200.5f, 10, -1), new Vector3(33, -7.25f, -1) };
			saved.moonsterAngles = new[] { 90, 270 };
			saved.moonsterScores = new[] { 12, 104 };
			saved.moonsterPulls = new[] { 0, 2 };
			saved.moonsterShields = new[] { true, false };
			saved.moonsterCocooning = new[] { false, true };
			saved.gemsAvialability = new[] { true, false, true };
			saved.gemsQuantity = new[] { 1, 5, 2 };
			saved.extraPullAvailability = new[] { false, true };
			saved.minePositions = new[] { new Vector3(5, 6, 0), Vector3.zero };
			saved.mineOwnerNumbers = new[] { 0, -1 };
			saved.collectiblePowerups = new[] { PowerupTypes.Shield, PowerupTypes.None };
			saved.activePowerups = new[] { PowerupTypes.Booster, PowerupTypes.Magnet };
			saved.remainingDeploysPerDepot = new[] { 2, -1 };
			saved.spawnedGemPositions = new[] { new Vector3(1, 2, 3) };
			saved.round = 4;
			saved.multiplier = 2;
			saved.remainingTheftTime = 3.5f;
			State loaded = State.createState();
			// Loading goes through SimpleJSON's parse, the same path the page's JSON takes.
			loaded.load(SimpleJSON.JSON.Parse(saved.stringify()).AsObject);
			Assert.Equal(winner, loaded.winnerNumber);
			Assert.Equal(saved.moonsterPositions, loaded.moonsterPositions);
			Assert.Equal(saved.moonsterScores, loaded.moonsterScores);
			Assert.Equal(saved.moonsterPulls, loaded.moonsterPulls);
			Assert.Equal(saved.gemsAvialability, loaded.gemsAvialability);
			Assert.Equal(saved.minePositions, loaded.minePositions);
			Assert.Equal(saved.mineOwnerNumbers, loaded.mineOwnerNumbers);
			Assert.Equal(saved.collectiblePowerups, loaded.collectiblePowerups);
			Assert.Equal(saved.activePowerups, loaded.activePowerups);
			// Comparing the full strings also covers the fields not checked one by one, such as
			// angles, shields, gem quantities and the scalar values.
			Assert.Equal(saved.stringify(), loaded.stringify());
		}
	}

	/// <summary>
	/// Player 0 hands the turn to 1 and the round stays 3; player 1 hands it back to 0 and the
	/// round becomes 4.
	/// </summary>
	[Theory]
	[InlineData(0, 1, 3)]
	[InlineData(1, 0, 4)]
	public void theTurnPassesToTheOtherPlayerAndTheRoundEndsAfterTheLast(int player, int next, int round) {
		using (Play play = new Play()) {
			Comparison.start(play);
			Play.add<tk2dSprite>("LoaderGraphic");
			TurnLogic turnLogic = Play.add<TurnLogic>("TurnLogic");
			// One frame runs before the fields are set, so they are assigned after the new
			// components' first frame.
			Engine.frame();
			turnLogic.currentPlayerNumber = player;
			turnLogic.round = 3;
			turnLogic.advanceTurn();
			Assert.Equal(next, turnLogic.currentPlayerNumber);
			Assert.Equal(round, turnLogic.round);
		}
	}
}
