/// <summary>
/// Collects gameplay counters from EventManager events and reports them as analytics events through
/// AnalyticsWrapper at tutorial level ends, turn ends and app backgrounding. Awake finds the
/// Config, TutorialLogic and TurnLogic objects and a shared XpManager, and Start subscribes each
/// handler, wrapped in EventCallback. Handlers update per-instance counters (gems, moves, redos,
/// sundrops, opponent hits) and static tutorial counters that outlive this component. The reporting
/// methods read those counters into event names built by getTutorialEventPrefix or
/// AnalyticsWrapper.turnTypePrefix. tutorialAttempts is mirrored to PlayerPrefs so it survives
/// restarts, and it is zeroed when a tutorial level ends in success or skip.
/// </summary>
[System.Serializable]
public class TurnAnalytics : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Static, so this reference is shared by every instance and looked up by whichever Awake first
    /// finds it unset.
    /// </summary>
    [System.NonSerialized]
    private  static  XpManager xpManager ;
    [System.NonSerialized]
    private  static  int tutorialAttempts ;
    [System.NonSerialized]
    private  static  int tutorialMoves ;
    private  Config config ;
    private  TutorialLogic tutorialLogic ;
    private  TurnLogic turnLogic ;
    private  int movesMadeThisChapter ;
    private  int touchesAfterMovesEnded ;
    private  bool allMovesStrong ;
    private  bool allMovesWeak ;
    private  int sundropsCollected ;
    private  int redosUsed ;
    private  bool waitingForOpponentHit ;
    private  int opponentHits ;
    private  int gemsCollected ;
    private  int gemsStashed ;
    private  int gemsStolen ;
    private  int moves ;
    
    /// <summary>
    /// Adapts a plain delegate to ICallable so EventManager can invoke it; DynamicInvoke requires
    /// the event's argument count and types to match the wrapped delegate's signature.
    /// </summary>
    private sealed class EventCallback : Boo.Lang.ICallable
    {
        private readonly System.Delegate handler;
        public EventCallback(System.Delegate handler)
        {
            this.handler = handler;
        }
        public object Call(object[] args)
        {
            return this.handler.DynamicInvoke(args);
        }
    }
    
    public TurnAnalytics() : base()
    {
        // Both flags start true and onMove can only clear them, so they mean "every tutorial move
        // so far was strong/weak"; with no moves both stay true.
        this.allMovesStrong = true;
        this.allMovesWeak = true;
    }
    public  virtual  void Awake()
    {
        this.config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
        this.tutorialLogic = (TutorialLogic)UnityEngine.Object.FindObjectOfType(typeof(TutorialLogic));
        this.turnLogic = (TurnLogic)UnityEngine.Object.FindObjectOfType(typeof(TurnLogic));
        // The Unity object test is also false for a destroyed XpManager, so a destroyed one is
        // looked up again.
        if (!TurnAnalytics.xpManager)
            TurnAnalytics.xpManager = (XpManager)UnityEngine.Object.FindObjectOfType(typeof(XpManager));
        // Outside tutorial mode this component removes itself from the "Comparison" scene.
        if (UnityEngine.Application.loadedLevelName == "Comparison" && this.config && !this.config.tutorial)
            UnityEngine.Object.Destroy(this);
    }
    public  virtual  void Start()
    {
        // Without a saved key the static count keeps its in-memory value.
        if (UnityEngine.PlayerPrefs.HasKey("TutorialAttempts"))
            TurnAnalytics.tutorialAttempts = UnityEngine.PlayerPrefs.GetInt("TutorialAttempts");
        EventManager.subscribe("onPullComplete", new EventCallback(new System.Action(this.onPullComplete)), this);
        EventManager.subscribe("addPull", new EventCallback(new System.Func<int>(this.onAddPull)), this);
        EventManager.subscribe("redo", new EventCallback(new System.Action(this.onRedo)), this);
        EventManager.subscribe("chapterSuccess", new EventCallback(new System.Func<int>(this.onChapterSuccess)), this);
        EventManager.subscribe("tutorialSuccess", new EventCallback(new System.Action(this.onTutorialSuccess)), this);
        EventManager.subscribe("tutorialFailure", new EventCallback(new System.Action(this.onTutorialFailure)), this);
        EventManager.subscribe("tutorialSkip", new EventCallback(new System.Action(this.onTutorialSkip)), this);
        EventManager.subscribe("opponentHit", new EventCallback(new System.Action(this.onOpponentHit)), this);
        EventManager.subscribe("onGemCollection", new EventCallback(new System.Action<int, bool, bool>(this.onGemCollection)), this);
        EventManager.subscribe("move", new EventCallback(new System.Action<float>(this.onMove)), this);
        EventManager.subscribe("turnStart", new EventCallback(new System.Action(this.onTurnStart)), this);
        EventManager.subscribe("turnFinished", new EventCallback(new System.Action<bool>(this.onTurnFinished)), this);
        EventManager.subscribe("touchAfterMovesEnded", new EventCallback(new System.Func<int>(this.onTouchAfterMovesEnded)), this);
        // Level-start reporting runs only for tutorial scenes that are not comparison scenes.
        if (UnityEngine.Application.loadedLevelName.Contains("Tutorial") && !UnityEngine.Application.loadedLevelName.Contains("Comparison"))
            this.onTutorialLevelStart();
    }
    public  virtual  void onGemCollection(int amount, bool subtract, bool theft)
    {
        // Subtractions are ignored entirely; for example (3, false, true) adds 3 to gemsStolen and
        // (3, true, true) changes nothing.
        if (!subtract)
            if (theft)
                this.gemsStolen += amount;
            else
                this.gemsCollected += amount;
    }
    public  virtual  void onTutorialFailure()
    {
        // With tutorial level index 0 this gives "tutorial:1:end:failure:".
        string prefix = this.getTutorialEventPrefix("failure");
        AnalyticsWrapper.sendEvent(prefix + "event");
        // A single touch after moves ended is not reported; only two or more are.
        if (this.touchesAfterMovesEnded > 1)
            AnalyticsWrapper.sendEvent(prefix + "touchesAfterMovesEnded", (float)this.touchesAfterMovesEnded);
        if (this.tutorialLogic.activeMoonster.quantity > this.tutorialLogic.manyGemsThreshold)
            AnalyticsWrapper.sendEvent(prefix + "manyGemsCollected", (float)this.tutorialLogic.activeMoonster.quantity);
        if (this.allMovesStrong)
            AnalyticsWrapper.sendEvent(prefix + "allMovesStrong");
        if (this.allMovesWeak)
            AnalyticsWrapper.sendEvent(prefix + "allMovesWeak");
        // The count is part of the event name, for example
        // "tutorial:1:end:failure:2sundropsCollected".
        AnalyticsWrapper.sendEvent(prefix + this.sundropsCollected + "sundropsCollected");
        if (this.redosUsed > 0)
            AnalyticsWrapper.sendEvent(prefix + "redos", (float)this.redosUsed);
        AnalyticsWrapper.sendEvent(prefix + this.opponentHits + "opponentHits");
    }
    public  virtual  void onTutorialLevelUp(string outcome)
    {
        string prefix = this.getTutorialEventPrefix(outcome);
        // Sent before resetTutorialAttempts, so it carries the attempts spent on the level just
        // ended.
        AnalyticsWrapper.sendEvent(prefix + "attemptsThisLevel", (float)TurnAnalytics.tutorialAttempts);
        AnalyticsWrapper.sendEvent(prefix + "timeOnLevel", SimpleJSON.JSON.Parse("{\"timer\":\"tutorialLevel\"}").AsObject);
        this.resetTutorialAttempts();
        TurnAnalytics.tutorialMoves = 0;
        // Restarting the timer makes the next level's "timeOnLevel" measure from this level-up.
        AnalyticsWrapper.startTimer("tutorialLevel");
    }
    public  virtual  void resetTutorialAttempts()
    {
        UnityEngine.Debug.Log("resetTutorialAttempts");
        TurnAnalytics.tutorialAttempts = 0;
        // Clears the persisted copy too, so a restart does not restore the old count.
        UnityEngine.PlayerPrefs.SetInt("TutorialAttempts", 0);
    }
    public  virtual  void onTutorialLevelStart()
    {
        TurnAnalytics.tutorialMoves = 0;
        string eventName = AnalyticsWrapper.turnTypePrefix();
        // Replay scenes are recognised by a name ending in "Replay".
        if (UnityEngine.Application.loadedLevelName.EndsWith("Replay"))
            eventName = eventName + "replay:";
        else
            eventName = eventName + "turn:";
        AnalyticsWrapper.sendEvent(eventName + "started", SimpleJSON.JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
    }
    public  virtual  void onTurnStart()
    {
        string eventName = AnalyticsWrapper.turnTypePrefix();
        // The timer started here is the one later reports name: "turn" for sendTurnEndEvents,
        // "replay" for the backgrounding report.
        if (this.turnLogic.isReplayPlaying)
        {
            eventName = eventName + "replay:";
            AnalyticsWrapper.startTimer("replay");
        }
        else
        {
            eventName = eventName + "turn:";
            AnalyticsWrapper.startTimer("turn");
        }
        eventName = eventName + "start";
        if (AnalyticsWrapper.playedInPreviousVisit)
            eventName = eventName + ":playedInPreviousVisit";
        AnalyticsWrapper.sendEvent(eventName, SimpleJSON.JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
        // Loading time is reported only for live turns, not replays.
        if (!this.turnLogic.isReplayPlaying)
            AnalyticsWrapper.sendEvent("level:loadingTime", SimpleJSON.JSON.Parse("{\"timer\":\"levelLoading\", \"sendToMixpanel\":true, \"recurringEvent\":true}").AsObject);
    }
    public  virtual  string getTutorialEventPrefix(string outcome)
    {
        string prefix = "tutorial:";
        // One is added to the current tutorial level; for example a level of 2 yields
        // "tutorial:3:".
        int level = FlowManager.getCurrentTutorialLevel() + 1;
        prefix = prefix + (level + ":");
        // Background prefixes record where the app was left, e.g.
        // "tutorial:3:backgroundInActivation:fromLevel:chapter1:"; any other outcome gives
        // "tutorial:3:end:<outcome>:".
        if (outcome == "backgroundInActivation")
        {
            prefix = prefix + "backgroundInActivation:";
            if (UnityEngine.Application.loadedLevelName == "Comparison")
                prefix = prefix + ("fromComparison:" + UnityEngine.PlayerPrefs.GetString("tutorialPhase") + ":");
            else
                if (UnityEngine.Application.loadedLevelName.EndsWith("Replay"))
                    prefix = prefix + "fromReplay:";
                else
                {
                    prefix = prefix + "fromLevel:";
                    TutorialChapter tutorialChapter = (TutorialChapter)UnityEngine.Object.FindObjectOfType(typeof(TutorialChapter));
                    // Without a TutorialChapter in the scene the chapter segment is left out.
                    if (tutorialChapter)
                        prefix = prefix + ("chapter" + tutorialChapter.chapterIndex + ":");
                }
        }
        else
            prefix = prefix + ("end:" + outcome + ":");
        return prefix;
    }
    public  virtual  void OnApplicationPause(bool isPaused)
    {
        // Reports only when the app is being paused and AnalyticsWrapper.userActivated is false;
        // resuming does nothing.
        if (isPaused && !AnalyticsWrapper.userActivated)
        {
            if (this.config && this.config.tutorial)
                this.sendTutorialBackgroundEvents();
            else
                if (this.turnLogic.isReplayPlaying)
                    AnalyticsWrapper.sendEvent(AnalyticsWrapper.turnTypePrefix() + "replay:backgroundInActivation", SimpleJSON.JSON.Parse("{\"timer\":\"replay\", \"sendToMixpanel\": true}").AsObject);
                else
                    if (UnityEngine.PlayerPrefs.HasKey("asyncTurnCompletedCounter") && UnityEngine.PlayerPrefs.GetInt("asyncTurnCompletedCounter") > 8)
                        AnalyticsWrapper.sendEvent(AnalyticsWrapper.turnTypePrefix() + "turn:backgroundInActivation:turns", (float)UnityEngine.PlayerPrefs.GetInt("asyncTurnCompletedCounter"));
            // Runs after whichever branch applied, so queued events are submitted before the app
            // goes to the background.
            GA_Queue.ForceSubmit();
        }
    }
    public  virtual  void sendTutorialBackgroundEvents()
    {
        string prefix = this.getTutorialEventPrefix("backgroundInActivation");
        AnalyticsWrapper.sendEvent(prefix + "attemptsThisLevel", (float)TurnAnalytics.tutorialAttempts);
        // Sends movesMadeThisChapter, which counts pulls since the last chapterSuccess.
        AnalyticsWrapper.sendEvent(prefix + "attemptsThisChapter", (float)this.movesMadeThisChapter);
        AnalyticsWrapper.sendEvent(prefix + "timeOnLevel", SimpleJSON.JSON.Parse("{\"timer\":\"tutorialLevel\"}").AsObject);
        AnalyticsWrapper.sendEvent(prefix + this.redosUsed + "redos");
        // Move-quality details are sent only when at least one tutorial move was made; otherwise a
        // single "noMoves" event stands in.
        if (TurnAnalytics.tutorialMoves > 0)
        {
            AnalyticsWrapper.sendEvent(prefix + "moves", (float)TurnAnalytics.tutorialMoves);
            if (this.tutorialLogic && this.tutorialLogic.activeMoonster.quantity > this.tutorialLogic.manyGemsThreshold)
                AnalyticsWrapper.sendEvent(prefix + "manyGemsCollected", (float)this.tutorialLogic.activeMoonster.quantity);
            if (this.allMovesStrong)
                AnalyticsWrapper.sendEvent(prefix + "allMovesStrong");
            if (this.allMovesWeak)
                AnalyticsWrapper.sendEvent(prefix + "allMovesWeak");
            AnalyticsWrapper.sendEvent(prefix + this.sundropsCollected + "sundropsCollected");
            AnalyticsWrapper.sendEvent(prefix + this.opponentHits + "opponentHits");
        }
        else
            AnalyticsWrapper.sendEvent(prefix + "noMoves");
        if (this.touchesAfterMovesEnded > 1)
            AnalyticsWrapper.sendEvent(prefix + "touchesAfterMovesEnded", (float)this.touchesAfterMovesEnded);
        // Triggered after all background events have been sent.
        EventManager.trigger("sendFailureReplay");
    }
    public  virtual  void sendTurnEndEvents()
    {
        // These stay zero in tutorial and pass-and-play modes, where the duration event carries no
        // turn numbers or XP.
        int turnNumber = default(int);
        int turnNumberInLevel = default(int);
        int xp = default(int);
        string eventName = AnalyticsWrapper.turnTypePrefix();
        eventName = eventName + "turn:end:";
        if (!this.config.tutorial && !this.config.passAndPlay)
        {
            // accumulate returns a boxed value that must be unboxed as an int.
            turnNumber = Boo.Lang.Runtime.RuntimeServices.UnboxInt32(AnalyticsWrapper.accumulate("asyncTurnCompleted"));
            turnNumberInLevel = Boo.Lang.Runtime.RuntimeServices.UnboxInt32(AnalyticsWrapper.accumulate("asyncTurnsThisLevel"));
            UnityEngine.Debug.LogWarning("turnNumber = " + turnNumber);
            // For example 5 collected plus 2 stolen gems at 10 XP per gem gives 70; the cast
            // truncates fractional XP, and stashed gems add nothing.
            xp = (int)((this.gemsCollected + this.gemsStolen) * TurnAnalytics.xpManager.xpPerGem);
            // The JSON options are assembled by string concatenation, so the numbers are inserted
            // unquoted.
            AnalyticsWrapper.sendEvent(eventName + "duration", SimpleJSON.JSON.Parse("{\"timer\":\"turn\", \"sendToMixpanel\": true, \"recurringEvent\": true, " + "\"turnNumber\": " + turnNumber + ", \"turnNumberInLevel\": " + turnNumberInLevel + ", \"xpGained\": " + xp + "}").AsObject);
        }
        else
            AnalyticsWrapper.sendEvent(eventName + "duration", SimpleJSON.JSON.Parse("{\"timer\":\"turn\", \"sendToMixpanel\": true, \"recurringEvent\": true}").AsObject);
        // Collected gems are always sent, even when zero, unlike stashed and stolen gems.
        AnalyticsWrapper.sendEvent(eventName + "gemsCollected", (float)this.gemsCollected);
        if (this.gemsStashed > 0)
            AnalyticsWrapper.sendEvent(eventName + "gemsStashed", (float)this.gemsStashed);
        if (this.gemsStolen > 0)
            AnalyticsWrapper.sendEvent(eventName + "gemsStolen", (float)this.gemsStolen);
        AnalyticsWrapper.sendEvent(eventName + "moves", (float)this.moves);
        if (this.redosUsed > 0)
            AnalyticsWrapper.sendEvent(eventName + "redos", (float)this.redosUsed);
        if (AnalyticsWrapper.playedInPreviousVisit)
        {
            AnalyticsWrapper.sendEvent(eventName + "playedInPreviousVisit:<source>");
            // Marks the user as activated in preferences after reporting a return from a previous
            // visit.
            UnityEngine.PlayerPrefs.SetInt("UserActivated", 1);
        }
        // Only after push permission was requested: an app-level rejection takes precedence over a
        // system rejection, and otherwise approval is reported.
        if (UnityEngine.PlayerPrefs.HasKey("pushPermissionRequested"))
            if (UnityEngine.PlayerPrefs.HasKey("pushPermissionRejectedApp") && UnityEngine.PlayerPrefs.GetString("pushPermissionRejectedApp") == "true")
                AnalyticsWrapper.sendEvent(eventName + "pushNotificationRejected:app");
            else
                if (UnityEngine.PlayerPrefs.HasKey("pushPermissionRejectedSystem") && UnityEngine.PlayerPrefs.GetString("pushPermissionRejectedSystem") == "true")
                    AnalyticsWrapper.sendEvent(eventName + "pushNotificationRejected:system");
                else
                    AnalyticsWrapper.sendEvent(eventName + "pushNotificationApproved");
    }
    internal  void onPullComplete()
    {
        // Each completed pull counts toward both the chapter and the tutorial level, and the level
        // count is saved immediately.
        movesMadeThisChapter++;
        TurnAnalytics.tutorialAttempts++;
        UnityEngine.PlayerPrefs.SetInt("TutorialAttempts", TurnAnalytics.tutorialAttempts);
    }
    internal  int onAddPull()
    {
        // Returns the new sundrop count.
        return sundropsCollected += 1;
    }
    internal  void onRedo()
    {
        redosUsed++;
        // A redo that leaves the active moonster with no gems also clears the opponent hit count.
        if (this.tutorialLogic && this.tutorialLogic.activeMoonster.quantity == 0)
            this.opponentHits = 0;
    }
    internal  int onChapterSuccess()
    {
        // Zeroes the per-chapter pull count and returns that zero.
        return movesMadeThisChapter = 0;
    }
    internal  void onTutorialSuccess()
    {
        this.onTutorialLevelUp("success");
    }
    internal  void onTutorialSkip()
    {
        this.onTutorialLevelUp("skip");
    }
    internal  void onOpponentHit()
    {
        // onMove arms this flag, so several hits after one tutorial move count once; non-tutorial
        // moves never arm it.
        if (this.waitingForOpponentHit)
        {
            this.waitingForOpponentHit = false;
            this.opponentHits++;
        }
    }
    internal  void onMove(float strength)
    {
        if (this.config.tutorial)
        {
            this.waitingForOpponentHit = true;
            TurnAnalytics.tutorialMoves++;
            // The negated comparisons also clear both flags for a NaN strength; with thresholds of
            // 0.8 and 0.3, a strength of 0.5 clears both.
            if (!(strength >= this.tutorialLogic.strongMoveThreshold))
                this.allMovesStrong = false;
            if (!(strength <= this.tutorialLogic.weakMoveThreshold))
                this.allMovesWeak = false;
        }
        else
            this.moves++;
    }
    internal  void onTurnFinished(bool stashing)
    {
        // Replays produce no turn-end events.
        if (this.turnLogic.isReplayPlaying)
            return;
        if (stashing)
            this.gemsStashed = this.turnLogic.currentPlayersMoonster.quantity;
        this.sendTurnEndEvents();
    }
    internal  int onTouchAfterMovesEnded()
    {
        // Returns the new touch count.
        return touchesAfterMovesEnded += 1;
    }
}
