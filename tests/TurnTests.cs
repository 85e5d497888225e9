/*
 * Plays turns in an arena level with the Arena helpers: entering a session, pressing play, pulling
 * with drag vectors, and touching or colliding objects directly. sentMove reads back the move sent
 * to the page under onUserMoveEnd, and pullsAndEnds reduces a history item to its drags and turn
 * endings so two moves can be compared. The replay test uses two Play scopes: the first records a
 * move and the second replays it for the other player. The redo tests seed coins and server
 * prices, then press the redo button.
 */
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J7, J8, J9: a turn played in an arena level, replayed on the other side, a pull redone; the
// rules they rest on: theft share, the finish line's win threshold, the redo stack.
public class TurnTests {
	/// <summary>
	/// With these prices the first redo costs 500 and the second 750, so 1250 coins pay for exactly
	/// two.
	/// </summary>
	const string redoPrices = ",\"redoInitialPrice\":500,\"redoPriceIncrement\":250";

	/// <summary>A player who has seen the redo coach (so the first redo is not made free) with coins, prices from the server.</summary>
	static void redoPlayer(Play play, int coins) {
		PlayerPrefs.SetString("viewedRedoCoach", "true");
		Arena.start(play, redoPrices);
		play.page("{\"what\":\"currentBalance\",\"data\":" + coins + "}");
	}

	/// <summary>The data of the one move sent to the page.</summary>
	static JSONNode sentMove(Play play) {
		// Single throws unless exactly one onUserMoveEnd message was sent, so a turn reported
		// twice fails here.
		string js = play.sent("onUserMoveEnd").Single();
		// The message is embedded in a script call, so the JSON is cut from the first {"what" up
		// to the closing ");}" before being parsed.
		return JSON.Parse(js.Substring(js.IndexOf("{\"what\""), js.IndexOf(");}") - js.IndexOf("{\"what\"")))["data"];
	}

	static string[] pullsAndEnds(JSONNode historyItem) {
		// Keeps dragTail steps and any step whose name starts with "turn", dropping steps such as
		// gem collection.
		return historyItem["steps"].Children.Select(step => (string)step["eventName"]).Where(name => name == "dragTail" || name.StartsWith("turn")).ToArray();
	}

	/// <summary>The logged-in player (1) opens a new session in Level201, presses play and pulls to the right, up, then left.</summary>
	static ReplayManager threePulls(Play play) {
		Arena.start(play);
		ReplayManager replayManager = Arena.enter(play, Arena.session(1));
		Arena.play();
		Arena.pull(new Vector2(-150, 0));
		Arena.touch(replayManager.allGems[0], Arena.moonster(1));
		Arena.pull(new Vector2(0, -150));
		Arena.pull(new Vector2(150, 0));
		return replayManager;
	}

	/// <summary>
	/// Fails the test if the redo button does not accept the click.
	/// </summary>
	static void pressRedo() { Assert.True(Object.FindObjectOfType<RedoBuyButton>().GetComponent<tk2dUIItem>().simulateClick()); }

	/// <summary>
	/// The first pull spends one of three pulls. The gem adds its quantity to the player's count
	/// and the ExtraPull raises the pulls from 2 to 3, so four drags are recorded before
	/// turnFeedback and turnOver.
	/// </summary>
	[Fact]
	public void aTurnIsPlayedAndItsMoveSentToThePage() {
		using (Play play = new Play()) {
			Arena.start(play);
			ReplayManager replayManager = Arena.enter(play, Arena.session(1));
			Arena.play();
			Moonster me = Arena.moonster(1);
			Arena.pull(new Vector2(-150, 0));
			Assert.True(me.transform.position.x > 220, "launched away from the drag");
			Assert.True(!me.moving && me.rigidbody.velocity.magnitude < 1, "came to rest");
			Assert.Equal(2, me.remainingPulls);
			int worth = replayManager.allGems[0].quantity;
			Arena.touch(replayManager.allGems[0], me);
			Arena.touch(Object.FindObjectOfType<ExtraPull>(), me);
			Assert.Equal(worth, me.quantity);
			Assert.Equal(3, me.remainingPulls);
			Arena.pull(new Vector2(0, -150));
			Arena.pull(new Vector2(150, 0));
			Arena.pull(new Vector2(0, 150));
			Engine.run(2);
			JSONNode move = sentMove(play);
			Assert.Equal(new[] { "dragTail", "dragTail", "dragTail", "dragTail", "turnFeedback", "turnOver" }, pullsAndEnds(move["historyItem"]));
			// No Multiply was collected, so none expires while the moonsters rest.
			Assert.DoesNotContain(move["historyItem"]["steps"].Children, step => step["eventName"].Value == "powerupExpired");
			Assert.Equal(worth, move["finalState"]["moonsterScores"][1].AsInt);
			// The sent final state hands the turn to the rival (player 0).
			Assert.Equal(0, move["finalState"]["currentPlayerNumber"].AsInt);
			Assert.Equal("Comparison", play.levels.Last());
		}
	}

	/// <summary>
	/// Starts a launch without waiting for it to settle, then forces velocities frame by frame.
	/// </summary>
	[Fact]
	public void aMoveEndsAtTwoSlowFramesInARowNotAtTwoBounces() {
		using (Play play = new Play()) {
			Arena.start(play);
			Arena.enter(play, Arena.session(1));
			Arena.play();
			Moonster me = Arena.moonster(1);
			Arena.launch(new Vector2(-150, 0));
			Engine.frames(2);
			Vector3 velocity = me.rigidbody.velocity;
			// A bounce: one frame nearly at rest, then on at speed, then another bounce.
			foreach (Vector3 v in new[] { Vector3.zero, velocity, velocity, Vector3.zero }) {
				me.rigidbody.velocity = v;
				Engine.frame();
			}
			Assert.True(me.moving);
			Engine.frame();
			Assert.False(me.moving);
		}
	}

	/// <summary>
	/// Loading the same sent history item twice into the same object must yield as many HistoryStep
	/// children as sent steps, so a second load does not add to the first.
	/// </summary>
	[Fact]
	public void aSentMoveLoadedAgainIntoUsedObjectsWritesBackAsSent() {
		using (Play play = new Play()) {
			ReplayManager replayManager = threePulls(play);
			Engine.run(2);
			JSONNode move = sentMove(play);
			replayManager.createHistoryItem();
			HistoryItem item = replayManager.currentHistoryItem;
			// Loaded twice, as the tutorial's rival recap loads its move again.
			for (int i = 0; i < 2; i++) {
				item.load(move["historyItem"]);
				Engine.frame();
			}
			Assert.Equal(pullsAndEnds(move["historyItem"]), pullsAndEnds(item.toJSON()));
			Assert.Equal(move["historyItem"]["steps"].Count, item.GetComponentsInChildren<HistoryStep>().Length);
			State state = State.createState();
			// The board is reset first so the loaded final state is the only source of the scores
			// compared.
			state.resetBoard();
			state.load(move["finalState"].AsObject);
			Assert.Equal(move["finalState"]["moonsterScores"].ToString(), state.toJSON()["moonsterScores"].ToString());
		}
	}

	/// <summary>
	/// A move recorded by player 1 in the first harness is replayed in the second for player 0.
	/// Without a skip the rival ends within 1 unit of the sent final position; with a skip, 0.1
	/// seconds later it has not reached that position, though the item counts as done.
	/// </summary>
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void theMoveIsReplayedOnTheOtherSideUntilItsEndOrASkip(bool skip) {
		JSONNode move;
		using (Play play = new Play()) {
			threePulls(play);
			Engine.run(2);
			move = sentMove(play);
		}
		using (Play play = new Play()) {
			Arena.start(play);
			// Makes player 0 the logged-in player, so moonster 1 is the rival whose move is
			// replayed.
			play.page("{\"what\":\"loggedInPlayerNumber\",\"data\":0}");
			ReplayManager replayManager = Arena.enter(play, Arena.session(0));
			play.page(Arena.session(0, ",\"historyItem\":" + move["historyItem"] + ",\"finalState\":" + move["finalState"]));
			Moonster rival = Arena.moonster(1);
			Engine.run(1);
			Assert.True(rival.transform.position.x > 220, "the first pull is repeated");
			if (skip) GameObject.Find("SkipButton").GetComponent<tk2dUIItem>().simulateClick();
			Engine.run(skip ? 0.1f : 4);
			Assert.True(replayManager.currentHistoryItem.done);
			Assert.Equal(!skip, Vector3.Distance(rival.transform.localPosition, move["finalState"]["moonsterPositions"][1].AsVector3) < 1);
			// Exactly one analytics event names how the replay finished, by skip or by end.
			Assert.Single(play.sent("analyticsEvent"), js => js.Contains(skip ? ":skip\"" : ":end\""));
			Assert.Equal(new[] { "Level201", "Comparison" }, play.levels.Skip(play.levels.Count - 2));
		}
	}

	/// <summary>
	/// With 1000 coins, a redo after the last pull costs 500 and restores the position from before
	/// that pull. It also undoes the gem touched afterwards (quantity 0) and returns one pull. No
	/// move is sent and the level stays open, with or without the RedoFinger object.
	/// </summary>
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void aRedoAfterTheLastPullPaysRestoresTheBoardAndGivesThePullBack(bool finger) {
		using (Play play = new Play()) {
			redoPlayer(play, 1000);
			// Removes RedoFinger as each level loads, so the redo must work without it.
			if (!finger) Engine.levelLoading += level => Object.DestroyImmediate(GameObject.Find("RedoFinger"));
			ReplayManager replayManager = Arena.enter(play, Arena.session(1));
			Arena.play();
			Moonster me = Arena.moonster(1);
			Arena.pull(new Vector2(-150, 0));
			Arena.pull(new Vector2(0, -150));
			Vector3 before = me.transform.position;
			Arena.pull(new Vector2(150, 0));
			Arena.touch(replayManager.allGems[0], me);
			Assert.Equal(0, me.remainingPulls);
			pressRedo();
			Engine.run(2);
			Assert.Equal(500, CurrencyManager.getCurrentBalance());
			Assert.Equal(before, me.transform.position);
			Assert.Equal(0, me.quantity);
			Assert.Equal(1, me.remainingPulls);
			int worth = replayManager.allGems[1].quantity;
			Arena.touch(replayManager.allGems[1], me);
			Assert.Equal(worth, me.quantity);
			Assert.Empty(play.sent("onUserMoveEnd"));
			Assert.Equal("Level201", play.levels.Last());
		}
	}

	/// <summary>
	/// 1250 coins pay 500 and then 750, undoing two pulls back to the start with 3 pulls and a
	/// balance of 0, after which stateForRedo is null. With no coins left, a third redo sends
	/// showStore once and leaves the board and pulls as they are.
	/// </summary>
	[Fact]
	public void eachRedoUndoesOneMorePullAtARisingPriceUntilCoinsRunOut() {
		using (Play play = new Play()) {
			redoPlayer(play, 1250);
			ReplayManager replayManager = Arena.enter(play, Arena.session(1));
			Arena.play();
			Moonster me = Arena.moonster(1);
			Vector3 start = me.transform.position;
			Arena.pull(new Vector2(-150, 0));
			Vector3 afterFirst = me.transform.position;
			Arena.pull(new Vector2(0, -150));
			pressRedo();
			Engine.run(1.5f);
			Assert.Equal(afterFirst, me.transform.position);
			Assert.Equal(2, me.remainingPulls);
			pressRedo();
			Engine.run(1.5f);
			Assert.Equal(start, me.transform.position);
			Assert.Equal(3, me.remainingPulls);
			Assert.Equal(0, CurrencyManager.getCurrentBalance());
			Assert.Null(replayManager.stateForRedo);

			Arena.pull(new Vector2(-150, 0));
			Vector3 moved = me.transform.position;
			pressRedo();
			Engine.frame();
			Assert.Single(play.sent("showStore"));
			Assert.Equal(moved, me.transform.position);
			Assert.Equal(2, me.remainingPulls);
		}
	}

	/// <summary>
	/// With a rival holding 7 gems a hit moves 3 to the player and leaves 4; with 0 nothing moves.
	/// A theft is recorded in the history item only when gems were taken, and none is recorded once
	/// the history is cleared.
	/// </summary>
	[Theory]
	[InlineData(7, 3, true)]
	[InlineData(0, 0, true)]
	[InlineData(7, 3, false)]
	public void hittingTheRivalStealsItsShareOfGems(int rivalGems, int stolen, bool recording) {
		using (Play play = new Play()) {
			Arena.start(play);
			ReplayManager replayManager = Arena.enter(play, Arena.session(1, ",\"finalState\":" + Arena.state(1, rivalGems, 0)));
			Arena.play();
			Moonster me = Arena.moonster(1), rival = Arena.moonster(0);
			// Without a history item (cleared as the Comparison screen clears it) the theft goes unrecorded.
			if (!recording) replayManager.clearHistory();
			Arena.collide(me, rival);
			Assert.Equal(stolen, me.quantity);
			Assert.Equal(rivalGems - stolen, rival.quantity);
			if (recording) Assert.Equal(rivalGems > 0, replayManager.currentHistoryItem.stringify().Contains("\"theft\""));
		}
	}

	/// <summary>
	/// At 99 gems the finish line stays closed, so touching it neither wins nor sends a move. At
	/// 100 it is open and the player wins, sending one move with winnerPlayerNumber 1.
	/// </summary>
	[Theory]
	[InlineData(99, false)]
	[InlineData(100, true)]
	public void theFinishLineStashesOnlyFromTheWinThreshold(int gems, bool wins) {
		using (Play play = new Play()) {
			Arena.start(play);
			Arena.enter(play, Arena.session(1, ",\"finalState\":" + Arena.state(1, 0, gems)));
			Arena.play();
			Moonster me = Arena.moonster(1);
			FinishLine finishLine = Object.FindObjectOfType<FinishLine>();
			Assert.Equal(wins, finishLine.isOpen);
			Arena.touch(finishLine, me);
			Engine.run(2);
			Assert.Equal(wins, me.isWinner);
			Assert.Equal(wins ? 1 : 0, play.sent("onUserMoveEnd").Count);
			if (wins) Assert.Equal(1, sentMove(play)["winnerPlayerNumber"].AsInt);
		}
	}
}
