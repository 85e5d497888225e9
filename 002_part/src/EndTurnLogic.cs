/*
 * Ends the current player's turn. onTurnFinish skips repeated calls and replay playback, records a
 * feedback step, plays a sound and waits out the redo button animation. After that it broadcasts
 * turnFinished, advances the turn and saves state; while recording, it also reports the move to
 * the server. It ends by requesting the Comparison level. isTurnOver is the shared flag:
 * abortTurnFinish clears it during the wait to cancel the rest, and Start must run first to fill
 * the references used here.
 */
using UnityEngine;
using System;
using System.Collections;
using SimpleJSON;
using Boo.Lang;

[Serializable]
public class EndTurnLogic : MonoBehaviour
{
	public float popupDuration;

	public AudioClip stashingSound;

	public AudioClip noStashingSound;

	public ReplayManager replayManager;

	/// <summary>
	/// Set when a finish begins; only abortTurnFinish clears it, so later finish calls are ignored
	/// until then.
	/// </summary>
	public bool isTurnOver;

	private Config config;

	private TurnLogic turnLogic;

	private RedoBuyButton redoToggleButton;

	private ReplayRecorder replayRecorder;

	public virtual void Start()
	{
		config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
		turnLogic = (TurnLogic)UnityEngine.Object.FindObjectOfType(typeof(TurnLogic));
		replayManager = (ReplayManager)UnityEngine.Object.FindObjectOfType(typeof(ReplayManager));
		redoToggleButton = (RedoBuyButton)UnityEngine.Object.FindObjectOfType(typeof(RedoBuyButton));
		isTurnOver = false;
		EventManager.subscribe("playFeedbackSound", new BoolCallable(playFeedbackSound), this);
	}

	public virtual void Update()
	{
	}

	public virtual void sendMoveToServer()
	{
		// Local replays and pass-and-play never send moves to the server.
		if (!config.localReplay && !config.passAndPlay)
		{
			UnityEngine.Debug.Log("sendMoveToServer");
			JSONClass message = new JSONClass();
			message["what"] = new JSONData("onUserMoveEnd");
			message["data"]["historyItem"] = replayManager.currentHistoryItem.toJSON();
			message["data"]["finalState"] = replayManager.currentState.toJSON();
			JSONArray moonsterScores = message["data"]["finalState"]["moonsterScores"].AsArray;
			// winnerPlayerNumber is written only when winnerNumber is an index into
			// moonsterScores. With 2 scores and winnerNumber 1 it becomes 1; an index outside that
			// range leaves the key out.
			for (int i = 0; i < moonsterScores.Count; i++)
			{
				if (replayManager.currentState.winnerNumber == i)
				{
					message["data"]["winnerPlayerNumber"] = new JSONData(i);
				}
			}
			WebViewObject.send(message);
		}
	}

	public virtual void playFeedbackSound(bool stashing)
	{
		if (stashing)
		{
			AudioSource.PlayClipAtPoint(stashingSound, UnityEngine.Camera.mainCamera.transform.position);
		}
		else
		{
			AudioSource.PlayClipAtPoint(noStashingSound, UnityEngine.Camera.mainCamera.transform.position);
		}
	}

	public virtual ReplayRecorder getReplayRecorder()
	{
		// Looked up once by tag and cached; it expects a CurrentPlayer-tagged object to exist.
		if (replayRecorder == null)
		{
			GameObject currentPlayer = GameObject.FindGameObjectWithTag("CurrentPlayer");
			replayRecorder = (ReplayRecorder)currentPlayer.GetComponent(typeof(ReplayRecorder));
		}
		return replayRecorder;
	}

	public virtual void onTurnFinish(bool stashing)
	{
		// Passes a no-op finishing callback.
		StartCoroutine_Auto(onTurnFinish(stashing, new VoidCallable(delegate
		{
		})));
	}

	public virtual IEnumerator onTurnFinish(bool stashing, System.Delegate finishStashing)
	{
		// CallableHandler adapts the plain delegate to ICallable.
		return onTurnFinish(stashing, new CallableHandler(finishStashing));
	}

	public virtual IEnumerator onTurnFinish(bool stashing, ICallable finishStashing)
	{
		// Stops if a finish is already under way or a replay is playing its current history item.
		if (isTurnOver || (replayManager.isPlaying && replayManager.currentHistoryItem.isPlaying))
		{
			yield break;
		}
		isTurnOver = true;
		redoToggleButton.onAnimate();
		getReplayRecorder().createStep(ReplayEventTypes.turnFeedback, stashing);
		playFeedbackSound(stashing);
		yield return new WaitForSeconds(redoToggleButton.animationDuration);

		// If abortTurnFinish ran during the wait, nothing further happens; the replay step and the
		// sound have already gone out.
		if (!isTurnOver)
		{
			yield break;
		}
		EventManager.trigger("turnFinished", new UnityScript.Lang.Array(new object[] { stashing }));
		// Defers the rest by one physics step after the broadcast.
		yield return new WaitForFixedUpdate();

		getReplayRecorder().createStep(ReplayEventTypes.turnOver);
		// These are captured before finishStashing and advanceTurn run, so they describe the
		// player whose turn is ending.
		int localTurnPlayerNumber = turnLogic.currentPlayerNumber;
		int localTurnStartingPlayerQuantity = turnLogic.currentPlayersMoonster.quantity;
		JSONClass finalPayload = JSON.Parse("{\"sendToServer\": true, \"timer\": \"betweenMoves\"}").AsObject;
		finishStashing.Call(new object[0]);
		if (!replayManager.isPlaying || (replayManager.currentHistoryItem != null && !replayManager.currentHistoryItem.isPlaying))
		{
			turnLogic.advanceTurn();
			replayManager.saveCurrentState();
			if (replayManager.isRecording)
			{
				// Gems collected equal the starting quantity minus the score recorded in the saved
				// state. For example, 12 at the start and 9 recorded gives 3.
				int thisTurnGemScore = replayManager.currentHistoryItem.state.moonsterScores[localTurnPlayerNumber];
				finalPayload["isStashing"] = new JSONData(stashing);
				finalPayload["gemsCollected"] = new JSONData(localTurnStartingPlayerQuantity - thisTurnGemScore);
				UnityScript.Lang.Array gemsCollectedArgs = new UnityScript.Lang.Array();
				gemsCollectedArgs.Push(localTurnStartingPlayerQuantity - thisTurnGemScore);
				EventManager.trigger("gemsCollectedInTurn", gemsCollectedArgs);
				finalPayload["turnNumber"] = new JSONData(PlayerPrefs.GetInt("asyncTurnCompletedCounter"));
				sendMoveToServer();
				// Removes the stored AI end state for this session once the move is sent.
				PlayerPrefs.DeleteKey("aiEndStateInSession_" + replayManager.currentSessionId);
			}
			else if (replayManager.currentHistoryItem != null)
			{
				replayManager.currentHistoryItem.done = true;
			}
			replayManager.updateSessionWatchedReplayFlag(false);
		}
		// The analytics event, the phase change and the Comparison load still run when replay
		// playback skipped the block above.
		AnalyticsWrapper.sendEvent("<levelPrefix>:done", finalPayload);
		FlowManager.setScreenPhase("done");
		AnalyticsWrapper.startTimer("betweenMoves", true);
		EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
	}

	public virtual void abortTurnFinish()
	{
		isTurnOver = false;
	}

	public virtual void Main()
	{
	}

	private sealed class BoolCallable : ICallable
	{
		private readonly Action<bool> action;

		public BoolCallable(Action<bool> action)
		{
			this.action = action;
		}

		public object Call(object[] args)
		{
			action((bool)args[0]);
			return null;
		}
	}

	private sealed class VoidCallable : ICallable
	{
		private readonly Action action;

		public VoidCallable(Action action)
		{
			this.action = action;
		}

		public object Call(object[] args)
		{
			action();
			return null;
		}
	}
}
