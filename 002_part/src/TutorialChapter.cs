using UnityEngine;
using System.Collections;
using SimpleJSON;
/// <summary>
/// Tutorial chapter. Handle the outcome of a tutorial chapter under various conditions, is subclassed for specific needs of chapters.
/// </summary>
[System.Serializable]
public class TutorialChapter : MonoBehaviour {
    /// <summary>
    /// The chapter index. This is parsed automatically from name, so the names of tutorial coaches won't fail if dragged around.
    /// </summary>
    /// <value>The index of the chapter.</value>
	public int chapterIndex = 0;
	
	/// <summary>
	/// The next chapter name.
	/// </summary>
	/// <value>The name of the next chapter.</value>
	public string nextChapterName;
	
	/// <summary>
	/// Should player pull always at this point, used regardless of success or failiure.
	/// </summary>
	/// <value><c>true</c> if force immediate redo; otherwise, <c>false</c>.</value>
	public bool forceImmediateRedo = true;
    /// <summary>
    /// Create a jackpot next to target? It is spawned at run time while the player is short of the win threshold.
    /// </summary>
    /// <value><c>true</c> if create jackpot; otherwise, <c>false</c>.</value>
	public bool createJackpot;
    /// <summary>
    /// The distance from target to created jackpot. A low value will dupe the player in failing chapter.
    /// </summary>
    /// <value>The distance to created jackpot.</value>
	public float distanceToCreatedJackpot = 55f;
	
	[System.NonSerialized]
	public Config config;
	[System.NonSerialized]
	public TutorialLogic tutorialLogic;
	[System.NonSerialized]
	public Moonster moonster;
	[System.NonSerialized]
	public MoonsterCoach coach;
	[System.NonSerialized]
	public bool suppressAnalytics =  false;
	private float startingDistanceTraveled;
	private Vector2 accurateDirection;
	private TutorialFailReasons failReason = TutorialFailReasons.None;
	private ChapterState state;
	private int attempts;
	
	private Gem clonedJackpot;
	
	public virtual void Start () {
		config = (Config)FindObjectOfType(typeof(Config));
		tutorialLogic = (TutorialLogic)FindObjectOfType(typeof(TutorialLogic));
		moonster = Moonster.getCurrentPlayer();
		coach = (MoonsterCoach)GetComponent(typeof(MoonsterCoach));
		state = ChapterState.Sequence;
		if(config.tutorial) {
			// The object must be named "MoonsterCoach<scene>.<digit>..."; only the first character
			// after the dot is read, so indices above 9 are not supported, and any other name
			// makes int.Parse throw.
			chapterIndex = int.Parse( this.gameObject.name.Replace("MoonsterCoach" + Application.loadedLevelName + ".", string.Empty ).Substring(0, 1));
			if(!suppressAnalytics) {
				// Only chapter 1's start event carries the sendToMixpanel flag.
				if(chapterIndex == 1) {
					AnalyticsWrapper.sendEvent(chapterPrefix() + "start", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
				} else  {
					AnalyticsWrapper.sendEvent(chapterPrefix() + "start");
				}
			}
		}
		EventManager.subscribe("coachSequenceDone", delegate() {
			state = ChapterState.Waiting;
			return state;
		}, this);
		// Records the baseline so later distance checks measure only what was traveled since the
		// half pull was removed.
		EventManager.subscribe("removeHalfPull", delegate() { startingDistanceTraveled = getCurrentDistanceTraveled();	}, this);
		EventManager.subscribe("onPullComplete", onPull, this);
		EventManager.subscribe("moonsterNotMoving" + moonster.transform.parent.name, onMoonsterStop, this);
		EventManager.subscribe("redo", onRedo, this);
	}
	
	public virtual void Update () {
	}
	/// <summary>
	/// Returns the analytics prefix of the current chapter (eg tutorial2).
	/// This is used to build an event name that describes what succeeded or failed
	/// </summary>
	public virtual string chapterPrefix() {
		return AnalyticsWrapper.turnTypePrefix() + "chapter" + chapterIndex + ":";			
	}
	/// <summary>
	/// Performs this function when the player pulls a moonster
	/// </summary>
	public virtual void onPull() {
		attempts += 1;
		config.modalPopupActive = true;
		// An unset direction is a zero vector.
		if(accurateDirection == Vector2.zero) {
			Debug.LogWarning("User pulled, but chapter destination has not been set");
		} else {
			//Check if direction is fully off (either sideways or reverse)
			Vector2 pullDirection = (Vector2)(moonster.transform.rotation * Vector3.right);
			int angle = (int)Mathf.Abs(Vector2.Angle(pullDirection, accurateDirection));
			//Should be 0 unless failed by other means
			if(angle > config.reversePullAngleThreshold) {
				failReason = TutorialFailReasons.Reverse;
			} else if (angle > config.inaccuratePullAngleThreshold) {
				failReason = TutorialFailReasons.Off;
			}
		}
	}
	
	/// <summary>
	/// Performs this function when the moonster comes to a stop
	/// </summary>
	public virtual void onMoonsterStop() {
		// Stops only count after the coach sequence has finished, which moves the state to
		// Waiting.
		if(state == ChapterState.Waiting) {
			//Check where the moonster ended up
			if(isSuccess()) {
				Debug.Log("Chapter success");
				EventManager.trigger("chapterSuccess");
				onChapterSuccess();
			}else {
				Debug.Log("Chapter fail");
				//Drop to weak or inaccurate only when no other fail reason was found
				if(accurateDirection != Vector2.zero) { //Only in aiming chapters
					if(failReason == TutorialFailReasons.None) {
						float distanceTraveled = getCurrentDistanceTraveled() - startingDistanceTraveled;
						// Weak means the moonster covered less than the straight distance to the
						// target. For example, a target 200 units away with 150 traveled counts as
						// Weak.
						if(distanceTraveled < accurateDirection.magnitude) {
							failReason = TutorialFailReasons.Weak;
						} else  {
							failReason = TutorialFailReasons.Inaccurate;
						}
					}
					if(!suppressAnalytics) {
						AnalyticsWrapper.sendEvent(chapterPrefix() + "fail:" + failReason);
					}
					// The reason is reset after it is reported, so it doesn't carry into the next
					// attempt.
					failReason = TutorialFailReasons.None;
				}
				onChapterFail();
			}
		}
	}
	
	/// <summary>
	/// Things to do when the chapter fails and player uses redo.
	/// </summary>
	public virtual void onRedo() {
		state = ChapterState.Sequence;
		// The jackpot is recreated on redo only if the earlier one was collected or destroyed.
		createJackpotIfNeeded();
		StartCoroutine_Auto(onRedoCoroutine());
	}
	
	/// <summary>
	/// This determines when the redo state happens, when things are back in their initial place, and the coach can pop up again to say something.
	/// </summary>
	/// <returns>
	/// a ienumerator to be used with monobehaviour.
	/// </returns>
	public virtual IEnumerator onRedoCoroutine() {
		// This short delay lets pieces settle back in place before the coach speaks again.
		yield return new WaitForSeconds(0.3f);
		coach.goTo(SayingTypes.Instruction);
	}
	
	/// <summary>
	/// Determines if the chapter has succeded , runs in onMoonsterStop
	/// </summary>
	/// <returns>
	/// is the chapter considered successful ? (default not)
	/// </returns>
	public virtual bool isSuccess() {
		return false;
	}
	
	/// <summary>
	/// Performs this function when the chapter fails.
	/// </summary>
	public virtual void onChapterFail() {
		UnityScript.Lang.Array args = new UnityScript.Lang.Array();
		// With forceImmediateRedo (the default), any failure goes to fail feedback even when pulls
		// remain. The bool in args tells the listener whether to show the retry overlay.
		if(!forceImmediateRedo && moonster.remainingPulls > 0) {
			state = ChapterState.Sequence;
			coach.goTo(SayingTypes.Instruction);
			args.Add(false);	
		} else {
			//No more pulls, switch to overview with fail feedback.
			state = ChapterState.FailFeedback;
			coach.goTo(SayingTypes.FailFeedback);
			args.Add(true);
		}
		//Pass the information to tutorial logic so the HUD will show a retry overlay with parameters.
		EventManager.trigger("chapterFailure", args);
	}

/// <summary>
/// Performs this function when the chapter succeeds, cleans up and spawns the next chapter.
/// </summary>
	public virtual void onChapterSuccess() {
		string eventName = chapterPrefix() + "finished:";
		// Zero attempts means the chapter succeeded without a counted pull, so it is reported as
		// skipped.
		if(attempts == 0) {
			eventName += "skipped";
		} else {
			eventName += "success";
		}
		if(!suppressAnalytics) {
			// Intermediate chapters report the attempt count; the last chapter (no next name)
			// sends the flagged event instead.
			if(!string.IsNullOrEmpty(nextChapterName)) {
				AnalyticsWrapper.sendEvent(eventName, attempts);
			} else {
				AnalyticsWrapper.sendEvent(eventName, JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
			}
		}
		CoachManager.spawnTutorialCoach(nextChapterName);
		//Always clean up after ourselves (does not take part in undo/retry)
		if(clonedJackpot) {
			Destroy(clonedJackpot.gameObject);
		}
	}
	
	/// <summary>
	/// Creates the jackpot if there is no jackpot visible, and if the chapter demands one.
	/// </summary>
	public virtual void createJackpotIfNeeded() {
		// Spawns only while the player is more than 10 below the win threshold, so collecting the
		// 10-point gem can't overshoot the win.
		if(createJackpot && !clonedJackpot && moonster.quantity < config.tutorialWinThreshold - 10) {
			clonedJackpot = Gem.spawnGem(10); //10 Genius
            clonedJackpot.transform.position = coach.targetObject.transform.position;
            //Add a random offset of distanceToCreatedJackpot units to the gemDuplicate.
            float angle = Random.value * Mathf.PI * 2;
            Vector2 offset = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * distanceToCreatedJackpot;
            Debug.Log("offset is " + offset);
			clonedJackpot.transform.position += (Vector3)offset;
		}
	}
	
	/// <summary>
	/// Sets the target object in the coach. Coach needs to be in scene already.
	/// </summary>
	/// <param name='targetObject'>
	/// Target game object.
	/// </param>
	public virtual void setTarget(GameObject targetObject) {
		coach.setTarget(targetObject);
		// The coach target has to be set first because the jackpot is placed at
		// coach.targetObject.
		createJackpotIfNeeded();
		setDestination(targetObject.transform.position);
	}
	/// <summary>
	/// Gets the current distance traveled.
	/// </summary>
	/// <returns>
	/// The current distance traveled. This is used internally for comparing starting and ending distances, 
	/// when checking if moonster has traveled far enough for it to be an accurate pull
	/// </returns>
	public virtual float getCurrentDistanceTraveled() {
		ReplayManager replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		if(replayManager && replayManager.currentHistoryItem) {
			return replayManager.currentHistoryItem.distanceTraveled;
		} else {
			// With no replay history the distance is 0, which makes the Weak check depend only on
			// the direction length.
			return 0;
		}	
	}
	
	/// <summary>
	/// Sets the desired destination, for measuring inaccurate and wild aims. This sets the accurateDirection property, which holds the optimal vector for exact match.
	/// </summary>
	/// <param name='destination'>
	/// Destination.
	/// </param>
	public virtual void setDestination(Vector2 destination) {
		// Both the angle check and the Weak check use this vector. It is captured from the
		// moonster's position at this moment, so it goes stale if setDestination isn't called
		// again.
		accurateDirection = destination - (Vector2)moonster.transform.position;
	}
}
/// <summary>
/// Tutorial chapter finish line subclasses tutorial chapter, it has more specific onChapterFail and HandlePull behaviours.
/// It wraps up the functionality by being able to change the target finish line and using sundrop/jackpot as a fallback.
/// </summary>
[System.Serializable]
public class TutorialChapterFinishLine : TutorialChapter {
	/// <summary>
	/// The jackpot chapter name to load in fallback cases.
	/// </summary>
	public string jackpotChapterName;
	
	/// <summary>
	/// The sundrop chapter name to load in fallback cases.
	/// </summary>
	public string sundropChapterName;
	
	/// <summary>
	/// The target offset. In case a tutorial doesn't need to be super exact, this can be set to nonzero Vector2.
	/// Instead of removing focous from the aiming mechanism, this is used up there too.
	/// </summary>
	public Vector2 targetOffset;
	private FinishLine targetedFinishLine; //Set by choosing finish line that is reachable to win
    /// <summary>
    /// Whether the player has stashed, which counts as winning this chapter.
    /// </summary>
    /// <value><c>true</c> if didStash</value>
	private bool didStash;
	
	public override void Start () {
		base.Start();
		// The moonster needs line of sight to an open finish line. A closed line falls back to the
		// jackpot chapter, and no line of sight at all falls back to the sundrop chapter.
		findTargetFinishLine();
		if(this.targetedFinishLine) {
			if(!targetedFinishLine.isOpen) {
				returnToPreviousChapter(jackpotChapterName);
			} else {
				AnalyticsWrapper.sendEvent(chapterPrefix() + "hasLosToFinishLine");
				// Stashing counts as a win and triggers the collection of 250 gems.
				EventManager.subscribe("stashing", delegate() { //Force a win, used by coaching to get the approval mechanic working.
					didStash = true;
					EventManager.trigger("gemsCollectedInTurn", 250f);
				}, this);
				targetFinishLine();
			}
		} else {
			returnToPreviousChapter(sundropChapterName);
		}
	}
	
    /// <summary>
    /// Find a target that can be won.
    /// This scans for the finish lines that are in direct line of sight of the moonster, and sets one
    /// </summary>
	public virtual void findTargetFinishLine() {
		FinishLine[] finishLines = (FinishLine[])FindObjectsOfType(typeof(FinishLine));	
		FinishLine closestFinishLine = null;
		float closestFinishLineDistance = float.PositiveInfinity;
		foreach(FinishLine fl in finishLines) {
		//Choose the closest one that can be reached by player.
			GameObject losTarget = fl.transform.Find("LosTarget").gameObject;
			float currentDistance =  Vector2.Distance(moonster.transform.position, fl.transform.position);
			if(LosChecker.hasLos(moonster, losTarget) && currentDistance < closestFinishLineDistance) {
				closestFinishLine = fl;
				closestFinishLineDistance = currentDistance;
			}
		}
		if(closestFinishLine) {
			targetedFinishLine = closestFinishLine;
		} else {
			targetedFinishLine = null;
			Debug.LogWarning("No finishLine reachable, moonster localPosition = " + moonster.transform.localPosition);
		}
	}
	/// <summary>
	/// Fallback mechanism, when there is no line of sight to the finish line. Resurrect the coach under a different chapter name.
	/// </summary>
	public virtual void returnToPreviousChapter(string chapterName) {
		// Firing chapterSuccess clears this chapter's coach as if it had finished before the
		// fallback coach is spawned.
		EventManager.trigger("chapterSuccess"); //Clean up, just like the tutorial was finished
		MoonsterCoach coach = CoachManager.spawnTutorialCoach(chapterName);
		coach.startFrom = SayingTypes.Instruction;
		((TutorialChapter)coach.GetComponent(typeof(TutorialChapter))).suppressAnalytics = true; //Don't report fallback cases...
	}
	/// <summary>
	/// Sets the camera target, and the redo-requirements settings
	/// </summary>
	public virtual void targetFinishLine() {
		base.setTarget(targetedFinishLine.gameObject);
	}
	
	/// <summary>
	/// Things to do when the chapter fails.
	/// </summary>
	public override void onChapterFail() {
		findTargetFinishLine();
		// While pulls remain, this chapter retargets, which ignores forceImmediateRedo. Only
		// running out of pulls uses the base fail flow.
		if(moonster.remainingPulls > 0) {
			if(targetedFinishLine) {
				targetFinishLine();
				coach.goTo(SayingTypes.Instruction);
			} else {
				returnToPreviousChapter(sundropChapterName);
			}
		} else {
			base.onChapterFail();
		}
	}
	
	/// <summary>
	/// Determines if the chapter has succeded , runs in onMoonsterStop
	/// </summary>
	/// <returns>
	/// is the chapter considered successful ? (overriden to look at didStash)
	/// </returns>
	public override bool isSuccess() {
		return didStash;
	}
}
/// <summary>
/// Tutorial chapter focused around simply walking around and collecting a number of gems, back to before half pull removed
/// </summary>
[System.Serializable]
public class TutorialChapterFirstPull : TutorialChapter {
	public override void Start () {
		base.Start();
	}
	
	/// <summary>
	/// Determines if the chapter has succeded , runs in onMoonsterStop
	/// </summary>
	/// <returns>
	/// is the chapter considered successful ? - overriden to watch gemsCollectedThreshold
	/// </returns>
	public override bool isSuccess() {
		return moonster.quantity >= tutorialLogic.gemsCollectedThreshold;
	}
}
