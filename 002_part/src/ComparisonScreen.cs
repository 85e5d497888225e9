/*
 * Runs the screen that compares two players' gem scores after a move, from the first frame to the
 * end-game sequence. Start gathers scene objects, waits one frame, then calls init for an active
 * session or tutorial and uninit otherwise. init derives a named state, the scores before and
 * after the move, and which player moved, then either finishes at once or plays the turn summary.
 * The summary's "turnSummaryDone" event starts the score animation, and banner and coach events
 * then lead to the finish-line banner, the end-game sequence, or re-enabled buttons. These steps
 * share stasherPlayerNumber, initialScores, finalScores, the leader fields and currentStateName,
 * so init or skipReplay must run before the animation methods.
 */
using Boo.Lang.Runtime;
using System;
using System.Collections;
using Boo.Lang;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;
[Serializable]
public class ComparisonScreen : MonoBehaviour
{
    /// <summary>
    /// Filled in Start, or created from the "GameHistory" resource when the scene has none. It is
    /// the source of the current state, the history item being shown and both score arrays.
    /// </summary>
    public ReplayManager replayManager;
    /// <summary>
    /// "uninitialized" until updateStateName picks passAndPlay, tutorialDone, preReplay, preTurn,
    /// "preTurn:" plus a modifier, preWinSequence, postRematch or postTurn. Other methods compare
    /// these exact strings, and initPlayerObjects also uses Contains("preTurn").
    /// </summary>
    public string currentStateName;
    public AudioClip noStashingSound;
    public AudioClip stashingsSound;
    /// <summary>
    /// Holds every ComparisonUser in the scene, found in Awake. Scores are indexed by player
    /// number, and several places use 1 - n for the other player, which fits two players.
    /// </summary>
    public Component[] allPlayerObjects;
    public WinBackground winBackground;
    public ActionButton actionButton;
    public GameObject shareButton;
    public GameObject spinner;
    /// <summary>
    /// Seconds that showFinishLineBanner waits between showing a banner and moving on.
    /// </summary>
    public float finishLineBannerDuration;
    private Config config;
    private BackButton backButton;
    /// <summary>
    /// The user with the highest score seen in the latest scan. It is null after uninit, so the
    /// next scan starts fresh. Ties keep the earlier user because the scan test is strictly
    /// greater.
    /// </summary>
    private ComparisonUser leadersObject;
    /// <summary>
    /// Score of leadersObject at the time of the scan. showStashingAnimation reads it but does not
    /// update it.
    /// </summary>
    private int leadersQuantity;
    /// <summary>
    /// Scores before the move being shown, indexed by player number. With no history item, init
    /// sets this to the same array as finalScores.
    /// </summary>
    private int[] initialScores;
    /// <summary>
    /// Scores after the move. Init uses [0, 0] when there is no state or the state is default.
    /// </summary>
    private int[] finalScores;
    /// <summary>
    /// Player who made the move being shown. It comes from the current history item's state, or is
    /// 0 when there is none.
    /// </summary>
    private int stasherPlayerNumber;
    private UserData stashingUser;
    private ComparisonUser currentPlayersObject;
    private ComparisonUser opponentPlayersObject;
    private FacebookConnector fbConnector;
    private tk2dTextMesh roundsLabel;
    private MoonsterCoach coach;
    /// <summary>
    /// Set on press so that a release only counts when the press was also seen by Update.
    /// </summary>
    private bool isTouchedDown;
    private tk2dBaseSprite header;
    private UserProfileBar userProfileBar;
    private SuggestionPanel suggestionPanel;
    private TurnSummary turnSummary;
    private tk2dBaseSprite finishLineBanner;
    private tk2dTextMesh finishLineText;

    /// <summary>
    /// Wraps a parameterless delegate as the ICallable that EventManager.subscribe and updateScore
    /// take. Call ignores its arguments and returns null.
    /// </summary>
    private sealed class Callback : ICallable
    {
        private readonly Action action;

        public Callback(Action action)
        {
            this.action = action;
        }

        public object Call(object[] args)
        {
            action();
            return null;
        }
    }

    /// <summary>
    /// Collects scene references before any Start runs. The finish-line banner starts inactive and
    /// is only switched on in showFinishLineBanner.
    /// </summary>
    public virtual void Awake()
    {
        currentStateName = "uninitialized";
        allPlayerObjects = (ComparisonUser[])UnityEngine.Object.FindObjectsOfType(typeof(ComparisonUser));
        winBackground = (WinBackground)UnityEngine.Object.FindObjectOfType(typeof(WinBackground));
        header = (tk2dBaseSprite)GameObject.Find("Header").GetComponent(typeof(tk2dBaseSprite));
        userProfileBar = (UserProfileBar)UnityEngine.Object.FindObjectOfType(typeof(UserProfileBar));
        shareButton = GameObject.Find("ShareButton");
        turnSummary = (TurnSummary)UnityEngine.Object.FindObjectOfType(typeof(TurnSummary));
        finishLineBanner = (tk2dBaseSprite)GameObject.Find("FinishLineBanner").GetComponent(typeof(tk2dBaseSprite));
        finishLineText = (tk2dTextMesh)finishLineBanner.transform.GetComponentInChildren(typeof(tk2dTextMesh));
        finishLineBanner.gameObject.SetActive(false);
    }
    /// <summary>
    /// Resolves the remaining references, then yields one frame before branching, so the replay
    /// manager is read after other objects' Start methods have had a frame to run. Event
    /// subscriptions are made last.
    /// </summary>
    public virtual IEnumerator Start()
    {
        setHeaderSize();
        config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
        roundsLabel = (tk2dTextMesh)GameObject.Find("HeaderText").GetComponent(typeof(tk2dTextMesh));
        shareButton.SetActive(false);
        replayManager = (ReplayManager)UnityEngine.Object.FindObjectOfType(typeof(ReplayManager));
        if (replayManager == null)
            replayManager = (ReplayManager)((GameObject)UnityEngine.Object.Instantiate(Resources.Load("GameHistory"))).GetComponent(typeof(ReplayManager));
        fbConnector = (FacebookConnector)UnityEngine.Object.FindObjectOfType(typeof(FacebookConnector));
        actionButton = (ActionButton)UnityEngine.Object.FindObjectOfType(typeof(ActionButton));
        backButton = (BackButton)UnityEngine.Object.FindObjectOfType(typeof(BackButton));
        spinner = GameObject.Find("Spinner").gameObject;
        // The tutorial hides the back button. enableButtons also skips enabling it in the
        // tutorial.
        if (config.tutorial)
            backButton.gameObject.SetActive(false);
        // -1 is the "no winner" marker that most flow branches test. It is reset here and in
        // uninit.
        config.winnerPlayerNumber = -1;
        yield return null;
        // The tutorial always runs init, even without a session.
        if (replayManager.inSession || config.tutorial)
            init();
        else
            uninit();
        spinner.gameObject.SetActive(false);
        EventManager.subscribe("comparisonAd", new Callback(onComparisonAd), this);
        EventManager.subscribe("hardBackButtonPressed", new Callback(onHardBackButton), this);
        // "sessionDeselection" is also raised by returnToSessionList, so leaving a session always
        // ends in uninit.
        EventManager.subscribe("sessionDeselection", new Callback(uninit), this);
        EventManager.subscribe("turnSummaryDone", new Callback(onTurnSummaryDone), this);
        yield break;
    }

    /// <summary>
    /// Sets the state first, because the tutorial restore below and initPlayerObjects both branch
    /// on currentStateName.
    /// </summary>
    public virtual void init()
    {
        updateStateName();
        shareButton.SetActive(false);
        winBackground.hide();
        // A tutorial player who already made the first turn in an earlier run has their move
        // reloaded. The history is then cleared, so the code below takes the no-history branch.
        if (config.tutorial && PlayerPrefs.HasKey("tutorialPlayerGems") && currentStateName == "preTurn")
        {
            UnityEngine.Debug.Log("Player made first turn in previous session, restore scores");
            TutorialReplay.loadReplayMove();
            replayManager.clearHistory();
        }
        if (replayManager.currentState != null && !replayManager.currentState.isDefault)
            finalScores = replayManager.currentState.moonsterScores;
        else
            finalScores = ((int[])new Array(new object[] { 0, 0 }).ToBuiltin(typeof(int)));
        // With no history item, initial and final scores are the same array, so the stashing
        // animation shows a gain of 0. For example, final [5, 3] gives a gain of 0 for player 0.
        if (replayManager.currentHistoryItem && replayManager.currentHistoryItem.state)
        {
            stasherPlayerNumber = replayManager.currentHistoryItem.state.currentPlayerNumber;
            if (replayManager.currentHistoryItem.state.isDefault)
                initialScores = ((int[])new Array(new object[] { 0, 0 }).ToBuiltin(typeof(int)));
            else
                initialScores = replayManager.currentHistoryItem.state.moonsterScores;
        }
        else
        {
            stasherPlayerNumber = 0;
            initialScores = finalScores;
        }
        // The mover's user data supplies the winner's first name in showStashingAnimation.
        stashingUser = replayManager.getUserDataByPlayerNumber(stasherPlayerNumber);
        updateRoundsLabel();
        initPlayerObjects();
        if (config.passAndPlay)
            replayManager.levelNumber = 202;
    }

    /// <summary>
    /// Assigns player numbers, faces, pictures and the starting scores, then picks the leader. For
    /// example, with loggedInPlayerNumber 1 and two players, the reserved user gets 1 and the other
    /// gets (1+1)%2 = 0.
    /// </summary>
    public virtual void initPlayerObjects()
    {
        int score;
        foreach (ComparisonUser user in allPlayerObjects)
        {
            if (user.reservedForLoggedInPlayer)
                user.playerNumber = config.loggedInPlayerNumber;
            else
                user.playerNumber = (config.loggedInPlayerNumber + 1) % config.numberOfPlayers;
            // user.init runs as a coroutine, so it may still be running when the lines below
            // execute.
            StartCoroutine(user.init());
            user.moonsterAppearance.updateFace(MoonsterFaceStates.face_worried_front);
            Transform placeholderTransform = user.transform.Find("UserBackground/PlaceHolder");
            String fbId = replayManager.getFbUserIdByPlayerNumber(user.playerNumber);
            // The player picture loads asynchronously into the user's placeholder at 0.75 scale.
            StartCoroutine(fbConnector.displayPlayerImage(fbId, placeholderTransform, new Vector3(0.75f, 0.75f, 1), null));
            if (user.playerNumber == stasherPlayerNumber)
                currentPlayersObject = user;
            else
                opponentPlayersObject = user;
            // Users first show the before-move scores. showStashingAnimation later animates them
            // to finalScores.
            score = initialScores[user.playerNumber];
            user.updateScore(score, false);
            //first init
            if (leadersObject == null || score > leadersQuantity)
            {
                leadersObject = user;
                leadersQuantity = score;
            }
        }
        leadersObject.setLeader(true);
        // && binds tighter than ||. The summary is skipped, and the flow finished directly, for
        // preReplay outside the tutorial, for postRematch, and for any preTurn or passAndPlay
        // state with no history item. In every other state the turn summary plays, and its
        // "turnSummaryDone" event continues the flow.
        if (currentStateName == "preReplay" && !config.tutorial || (currentStateName == "postRematch" || (currentStateName.Contains("preTurn") && !replayManager.currentHistoryItem || currentStateName == "passAndPlay" && !replayManager.currentHistoryItem)))
            onInitDone(false);
        else
            activateTurnSummary();
    }

    /// <summary>
    /// Resets the screen so that init can run again for another session. The spinner stays on until
    /// Start or onInitDone turns it off.
    /// </summary>
    public virtual void uninit()
    {
        spinner.SetActive(true);
        currentStateName = "uninitialized";
        config.winnerPlayerNumber = -1;
        foreach (ComparisonUser user in allPlayerObjects)
            user.uninit();
        leadersObject = null;
        if (suggestionPanel)
            suggestionPanel.hide();
        // activateTurnSummary hid the player labels and showFinishLineBanner may have shown the
        // banner, so both are restored here.
        if (turnSummary.isVisible)
        {
            turnSummary.hide();
            showPlayerLabels();
            finishLineBanner.gameObject.SetActive(false);
        }
        // Clearing isDone makes the next session's updateStateName and action button treat the
        // summary as not yet watched.
        turnSummary.isDone = false;
        shareButton.SetActive(false);
    }

    /// <summary>
    /// A complete press and release of the primary button raises "skipAnimation" and restores the
    /// default screen sleep timeout.
    /// </summary>
    public virtual void Update()
    {
        if (Input.GetMouseButtonDown(0))
            isTouchedDown = true;
        else
            if (Input.GetMouseButtonUp(0))
        {
            if (isTouchedDown)
            {
                EventManager.trigger("skipAnimation");
                setSleepTimoutToDefault();
            }
            isTouchedDown = false;
        }
    }

    public virtual void setSleepTimoutToDefault()
    {
        // Writes the timeout only when it differs from the system setting.
        if (Screen.sleepTimeout != UnityEngine.SleepTimeout.SystemSetting)
            Screen.sleepTimeout = UnityEngine.SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// Shows the mover's gain, updates the leader and the winner data, then animates both scores
    /// after half a second. For example, initial [3, 5], final [9, 5] and mover 0 give a gain of 6
    /// and the banner "6 GEMS TOTAL!". In the tutorial's preTurn phase the banner uses
    /// finalScores[1] directly.
    /// </summary>
    public virtual IEnumerator showStashingAnimation()
    {
        int addedScore;
        string bannerMessage = null;
        if (config.tutorial && PlayerPrefs.GetString("tutorialPhase") == "preTurn")
            addedScore = finalScores[1];
        else
            addedScore = finalScores[stasherPlayerNumber] - initialScores[stasherPlayerNumber];
        bannerMessage = addedScore.ToString() + " GEMS TOTAL!";
        if (currentStateName != "postTurn")
            AudioSource.PlayClipAtPoint(stashingsSound, Camera.mainCamera.transform.position);
        EventManager.trigger("showMessageBanner", new Array(new object[] { bannerMessage, false }));
        // >= hands the crown to the mover on a tie as well. leadersQuantity is left unchanged
        // here.
        if (finalScores[stasherPlayerNumber] >= leadersQuantity)
        {
            leadersObject.leader = false;
            currentPlayersObject.leader = true;
        }
        if (replayManager.currentState.winnerNumber == stasherPlayerNumber)
        {
            config.winnerPlayerNumber = stasherPlayerNumber;
            config.winnerName = stashingUser.firstName;
            // The winner colour is set in a callback, so it may arrive after this method
            // continues.
            CustomizationLogic.getAppearanceByPlayerNumber(stasherPlayerNumber, (SimpleJSON.JSONNode appearance) =>
                (Color32)(config.winnerColor = appearance["primaryBodyColor"].AsColor32), this);
            if (!config.tutorial && !config.passAndPlay)
            {
                // If accumulate returns 3, the first event carries gameNumber 3. The server event
                // then ends ":gameEnd:4:win" or ":gameEnd:4:lose", depending on whether the
                // logged-in player won.
                int gamesCompleted = RuntimeServices.UnboxInt32(AnalyticsWrapper.accumulate("gamesCompleted"));
                AnalyticsWrapper.sendEvent(AnalyticsWrapper.turnTypePrefix() + "gameEnd", SimpleJSON.JSON.Parse("{\"sendToMixpanel\": true, \"recurringEvent\": true, \"gameNumber\": " + gamesCompleted + "}").AsObject);
                String serverEvent = "<levelPrefix>:gameEnd:" + (gamesCompleted + 1);
                if (config.winnerPlayerNumber == config.loggedInPlayerNumber)
                    serverEvent = serverEvent + ":win";
                else
                    serverEvent = serverEvent + ":lose";
                AnalyticsWrapper.sendEvent(serverEvent, SimpleJSON.JSON.Parse("{\"sendToServer\": true, \"gameNumber\": " + gamesCompleted + ", \"timer\": \"firstSessionList\"}").AsObject);
            }
        }
        yield return new WaitForSeconds(0.5f);
        opponentPlayersObject.updateScore(finalScores[1 - stasherPlayerNumber], true);
        // Runs when the mover's score animation ends. It subscribes before hiding the banner so
        // the hide-complete event is not missed. Without a winner the buttons are enabled here;
        // with a winner the flow continues through the finish-line banner.
        currentPlayersObject.updateScore(finalScores[stasherPlayerNumber], true, new Callback(delegate () {
            EventManager.subscribe("messageBannerHideComplete", new Callback(onMessageBannerHideComplete), this);
            EventManager.trigger("hideMessageBanner");
            if (config.winnerPlayerNumber == -1)
                onSequenceDoneOrSkipped();
        }));
        // Runs right away, before the callback above. It clears the playing flag and the spinner
        // without enabling any buttons.
        onInitDone(true);
    }

    /// <summary>
    /// Recomputes the state after the summary ends, then starts the score animation.
    /// </summary>
    public virtual void onTurnSummaryDone()
    {
        updateStateName();
        if (!config.tutorial && !config.passAndPlay && currentStateName != "postTurn")
        {
            // Marks the replay as watched, so a later visit to this session takes the
            // "watchedReplayPreviously" path and skipReplay.
            replayManager.updateSessionWatchedReplayFlag(true);
            actionButton.setPlayButton(false);
        }
        StartCoroutine(showStashingAnimation());
    }

    /// <summary>
    /// Raises "gameWin" with the logged-in player's score only when that player is the winner.
    /// </summary>
    public virtual void updateWonGems()
    {
        UnityEngine.Debug.Log("updateWonGems");
        if (config.winnerPlayerNumber == config.loggedInPlayerNumber)
            EventManager.trigger("gameWin", (float)finalScores[config.loggedInPlayerNumber]);
    }

    /// <summary>
    /// Acts only once the turn summary is both visible and done. For example, with a winThreshold
    /// of 20, a mover's final score of 22 shows the finish-line banner, while 15 just restores the
    /// labels, after updating the XP bar in postTurn.
    /// </summary>
    public virtual void onMessageBannerHideComplete()
    {
        UnityEngine.Debug.Log("onMessageBannerHideComplete");
        if (turnSummary.isVisible && turnSummary.isDone)
        {
            if (config.winnerPlayerNumber == -1)
                onInitDone(false);
            turnSummary.hide();
            if (finalScores[stasherPlayerNumber] >= config.winThreshold)
                StartCoroutine(showFinishLineBanner());
            else
                if (currentStateName == "postTurn")
            {
                userProfileBar.updateXpBar(true);
                showPlayerLabels();
            }
            else
                showPlayerLabels();
        }
    }

    /// <summary>
    /// The tutorial without a winner spawns a coach. If a coach exists, or the tutorial has a
    /// winner, the buttons wait for "coachDone"; otherwise they are enabled immediately.
    /// </summary>
    public virtual void onSequenceDoneOrSkipped()
    {
        if (config.tutorial && config.winnerPlayerNumber == -1)
            showCoachIfExists();
        if (coach || config.tutorial && config.winnerPlayerNumber != -1)
            EventManager.subscribe("coachDone", new Callback(enableButtons), this);
        else
            enableButtons();
    }

    public virtual void enableButtons()
    {
        // The action button stays disabled in postTurn and postRematch. postRematch shows the
        // suggestion panel instead.
        if (currentStateName != "postTurn" && currentStateName != "postRematch")
            actionButton.setEnabled(true);
        if (suggestionPanel && currentStateName == "postRematch")
            suggestionPanel.show();
        if (!config.tutorial && config.winnerPlayerNumber == -1)
            backButton.setEnabled(true);
        if (config.winnerPlayerNumber == -1)
            updateRoundsLabel();
        // Marks the screen as ready for input.
        FlowManager.setScreenPhase("ready");
    }

    /// <summary>
    /// Passing false also enables the buttons. Passing true leaves that to the score-animation
    /// callback.
    /// </summary>
    public virtual void onInitDone(bool waitForSequence)
    {
        replayManager.isPlaying = false;
        if (!config.passAndPlay && !config.tutorial)
            replayManager.clearViewedHistory();
        spinner.SetActive(false);
        if (!waitForSequence)
            onSequenceDoneOrSkipped();
    }

    /// <summary>
    /// Chooses the state by priority. Pass-and-play comes first, then the tutorial's done, replay
    /// and turn phases. Otherwise the order is: pending and unwatched replay, known winner,
    /// logged-in player's turn or no state, default state (rematch), and finally postTurn. Each
    /// branch also sets the action button's mode.
    /// </summary>
    public virtual void updateStateName()
    {
        string prevStateName = currentStateName;
        string modifier = "noPreviousTurns";
        if (config.passAndPlay)
        {
            currentStateName = "passAndPlay";
            actionButton.setPlayButton(false);
        }
        else
            if (config.tutorial)
            if (FlowManager.getCurrentTutorialLevel() > config.last_tutorial_level)
            {
                currentStateName = "tutorialDone";
                actionButton.setDoneTutorialButton();
            }
            else
                if (PlayerPrefs.GetString("tutorialPhase") == "preReplay")
            {
                currentStateName = "preReplay";
                actionButton.setReplayButton(true);
            }
            else
            {
                currentStateName = "preTurn";
                actionButton.setPlayButton(true);
                if (FlowManager.getCurrentTutorialLevel() == 0)
                    AnalyticsWrapper.startTimer("tutorialLevel");
            }
        else
        {
            if (replayManager.getWatchedReplayFlag())
            {
                modifier = "watchedReplayPreviously";
                // skipReplay may call onRematch and reload the scene, so this method can finish
                // while that load is already requested.
                skipReplay();
            }
            else
            {
                if (replayManager.isPlaying)
                    modifier = "watchedReplayNow";
                else
                    if (turnSummary.isDone)
                    modifier = "watchedRecapNow";
                // A receivedMove event is sent only for the "...Now" modifiers, meaning a replay
                // or recap watched in this visit.
                if (modifier.EndsWith("Now"))
                {
                    SimpleJSON.JSONClass param = SimpleJSON.JSON.Parse("{\"sendToServer\": true}").AsObject;
                    int[] scores = replayManager.currentState.moonsterScores;
                    int playerNumber = replayManager.currentState.currentPlayerNumber;
                    param["myStash"] = new SimpleJSON.JSONData(scores[playerNumber]);
                    param["rivalStash"] = new SimpleJSON.JSONData(scores[1 - playerNumber]);
                    AnalyticsWrapper.sendEvent("<sessionType>:receivedMove", param);
                }
            }
            if (replayManager.isReplayPending() && !turnSummary.isDone)
            {
                currentStateName = "preReplay";
                actionButton.setReplayButton(false);
                AnalyticsWrapper.sendEvent("existingSession:loadingTime", SimpleJSON.JSON.Parse("{\"sendToServer\": true, \"timer\":\"existingSessionSelectRequested\"}").AsObject);
            }
            else
                if (config.winnerPlayerNumber != -1)
            {
                currentStateName = "preWinSequence";
                actionButton.setPreWinSequence();
            }
            else
                if (replayManager.currentState == null || replayManager.currentState.currentPlayerNumber == config.loggedInPlayerNumber)
            {
                currentStateName = "preTurn:" + modifier;
                actionButton.setPlayButton(false);
            }
            else
                if (replayManager.currentState && replayManager.currentState.isDefault)
            {
                currentStateName = "postRematch";
                setupSuggestionPanel();
            }
            else
            {
                currentStateName = "postTurn";
                setupSuggestionPanel();
            }
        }
        // State-change events are sent only when the name really changed and the web view is
        // hidden. The first change reports leaving the last loaded screen instead of a Comparison
        // state.
        if ((prevStateName != currentStateName && !WebViewObject.isViewVisible()))
        {
            if (prevStateName == "uninitialized")
                FlowManager.sendStateChangeEvent("leaving", FlowManager.lastLoadedScreen, FlowManager.getScreenPhase());
            else
                FlowManager.sendStateChangeEvent("leaving", ("Comparison:" + prevStateName), FlowManager.getScreenPhase());
            FlowManager.sendStateChangeEvent("entering", "Comparison:" + currentStateName, FlowManager.getScreenPhase());
        }
    }

    /// <summary>
    /// Hides the labels while the summary plays. The summary is expected to raise
    /// "turnSummaryDone".
    /// </summary>
    public virtual void activateTurnSummary()
    {
        turnSummary.setup();
        hidePlayerLabels();
        StartCoroutine(turnSummary.show());
    }

    public virtual void hidePlayerLabels()
    {
        //http://unity3d.com/support/documentation/ScriptReference/Renderer-enable.html
        foreach (ComparisonUser user in allPlayerObjects)
        {
            user.nameLabel.renderer.enabled = false;
            user.userBackground.gameObject.SetActive(false);
        }
    }

    public virtual void showPlayerLabels()
    {
        foreach (ComparisonUser user in allPlayerObjects)
        {
            user.nameLabel.renderer.enabled = true;
            user.userBackground.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// In the tutorial, past the last level finishes the tutorial, the replay phase plays the
    /// rival's recap, and any other phase loads the tutorial level. Outside the tutorial, a pending
    /// unwatched replay shows the summary in place; otherwise the selected level loads.
    /// </summary>
    public virtual void onActionButtonPressed()
    {
        FlowManager.setScreenPhase("buttonClicked");
        spinner.gameObject.SetActive(true);
        if (config.tutorial)
        {
            int level = FlowManager.getCurrentTutorialLevel();
            if (level > config.last_tutorial_level)
                onTutorialDone();
            else
                if (PlayerPrefs.GetString("tutorialPhase") == "preReplay")
                playRivalRecap();
            else
            {
                replayManager.clearHistory();
                EventManager.trigger("levelLoadRequest", new Array("Tutorial" + level));
            }
        }
        else
            if (replayManager.isReplayPending() && !turnSummary.isDone)
        {
            spinner.gameObject.SetActive(false);
            actionButton.setEnabled(false);
            actionButton.hide();
            activateTurnSummary();
            AnalyticsWrapper.sendEvent(AnalyticsWrapper.turnTypePrefix() + "replay:done", SimpleJSON.JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
        }
        else
        {
            AnalyticsWrapper.startTimer("levelLoading");
            replayManager.clearHistory();
            replayManager.loadSelectedLevel();
        }
    }

    /// <summary>
    /// Tutorial path for the rival's move. It loads the saved move, takes its before and after
    /// scores, and moves the phase to "preTurn", which showStashingAnimation and updateStateName
    /// then see.
    /// </summary>
    public virtual void playRivalRecap()
    {
        int score;
        TutorialReplay.loadReplayMove();
        initialScores = replayManager.currentHistoryItem.state.moonsterScores;
        finalScores = replayManager.currentState.moonsterScores;
        foreach (ComparisonUser user in allPlayerObjects)
        {
            score = finalScores[user.playerNumber];
            //first init
            if (leadersObject == null || score > leadersQuantity)
            {
                leadersObject = user;
                leadersQuantity = score;
            }
        }
        leadersObject.setLeader(true);
        spinner.gameObject.SetActive(false);
        actionButton.setEnabled(false);
        actionButton.hide();
        PlayerPrefs.SetString("tutorialPhase", "preTurn");
        activateTurnSummary();
    }

    /// <summary>
    /// Stores the next tutorial level and sets levelupPending, which onComparisonAd checks before
    /// anything else.
    /// </summary>
    public virtual void onTutorialDone()
    {
        PlayerPrefs.SetInt("current_tutorial_level", FlowManager.getCurrentTutorialLevel() + 1);
        PlayerPrefs.Save();
        config.levelupPending = true;
        EventManager.trigger("levelLoadRequest", new Array("LevelUp"));
    }

    /// <summary>
    /// In the tutorial, level 2 with mover 0 shows "ROUND 2", level 0 shows "ROUND 1", and mover 1
    /// at level 2 shows "ROUND 3". In a session, a pending replay shows the round of the move being
    /// replayed.
    /// </summary>
    public virtual void updateRoundsLabel()
    {
        int level;
        if (config.tutorial)
            if (FlowManager.getCurrentTutorialLevel() != 0 && stasherPlayerNumber == 0)
                level = FlowManager.getCurrentTutorialLevel();
            else
                level = FlowManager.getCurrentTutorialLevel() + 1;
        else
            if (replayManager.isReplayPending())
            level = replayManager.currentHistoryItem.state.round;
        else
            if (replayManager.currentState)
            level = replayManager.currentState.round;
        else
            level = 1;
        roundsLabel.text = "ROUND " + level;
        roundsLabel.Commit();
    }

    /// <summary>
    /// Clears the history and hides a finished summary. onGameOver is wired to the sequence's
    /// completion, and the start event's argument says whether the logged-in player won.
    /// </summary>
    public virtual void playEndGameSequence()
    {
        replayManager.clearHistory();
        shareButton.SetActive(false);
        if (turnSummary.isVisible && turnSummary.isDone)
        {
            turnSummary.hide();
            showPlayerLabels();
        }
        EventManager.subscribe("EndGameSequenceComplete", new Callback(onGameOver), this);
        if (config.winnerPlayerNumber == config.loggedInPlayerNumber)
        {
            userProfileBar.updateXpBar(true);
            EventManager.trigger("engGameSequenceStart", new Array(new object[] { true }));
        }
        else
            EventManager.trigger("engGameSequenceStart", new Array(new object[] { false }));
    }

    /// <summary>
    /// Outside the tutorial it recomputes the state, sets up the win background, and offers sharing
    /// when the stored connection flag is "true".
    /// </summary>
    public virtual void onGameOver()
    {
        EventManager.trigger("hideMessageBanner");
        if (!config.tutorial)
        {
            updateStateName();
            winBackground.setup();
            if (!config.tutorial && PlayerPrefs.GetString("facebookConnected") == "true")
                shareButton.SetActive(true);
        }
        else
            showCoachIfExists();
        onSequenceDoneOrSkipped();
    }

    /// <summary>
    /// Sets the level number to -1 and offers a rematch outside the tutorial before the usual
    /// button flow.
    /// </summary>
    public virtual void onWinbackgroundComplete()
    {
        replayManager.levelNumber = -1;
        if (!config.tutorial)
        {
            actionButton.setRematchButton();
            backButton.setEnabled(true);
        }
        onSequenceDoneOrSkipped();
    }

    /// <summary>
    /// Resets the board, clears the history and reloads the Comparison scene, so Awake and Start
    /// run again.
    /// </summary>
    public virtual void onRematch()
    {
        spinner.gameObject.SetActive(true);
        FlowManager.setScreenPhase("rematchClicked");
        UnityEngine.Debug.Log("Restart game");
        replayManager.currentState.resetBoard();
        replayManager.clearHistory();
        EventManager.trigger("levelLoadRequest", new Array("Comparison"));
    }

    /// <summary>
    /// A pending level-up comes first, then the push-permission request. Otherwise an ad shows for
    /// profiles other than "whale", "paying" and "new". For "new", it shows only when the returned
    /// count is a multiple of 4: 4 or 8 shows one, 5 does not.
    /// </summary>
    public virtual void onComparisonAd()
    {
        UnityEngine.Debug.Log("onComparisonAd");
        spinner.gameObject.SetActive(true);
        if (config.levelupPending)
        {
            EventManager.trigger("levelLoadRequest", new Array("LevelUp"));
        }
        else
            if (PlayerPrefs.HasKey("pushPermissionRejectedApp"))
        {
            UnityEngine.Debug.Log("Ask for push permission again instead of showing ad");
            EventManager.trigger("levelLoadRequest", new Array("RequestPushPermission"));
        }
        else
        {
            bool showAd;
            string uProfileType = UserProfileManager.getUserProfileType();
            UnityEngine.Debug.Log("userProfileType = " + uProfileType);
            if (uProfileType == "whale" || uProfileType == "paying")
            {
                showAd = false;
            }
            else
                if (uProfileType == "new")
            {
                int timesReturnedToSessionList = RuntimeServices.UnboxInt32(AnalyticsWrapper.accumulate("timesReturnedToSessionList"));
                if (timesReturnedToSessionList % 4 == 0)
                    showAd = true;
                else
                    showAd = false;
            }
            else
                showAd = true;
            if (showAd)
            {
                EventManager.trigger("showFullScreenAd");
                spinner.gameObject.SetActive(true);
                StartCoroutine(onComparisonAdCoRoutine());
            }
            else
                returnToSessionList();
        }
    }

    /// <summary>
    /// Polls every frame until the ad stops showing, then leaves. An AdsManager must exist in the
    /// scene.
    /// </summary>
    public virtual IEnumerator onComparisonAdCoRoutine()
    {
        AdsManager adsManager = (AdsManager)UnityEngine.Object.FindObjectOfType(typeof(AdsManager));
        while (adsManager.adShowing)
        {
            yield return null;
        }
        returnToSessionList();
    }

    /// <summary>
    /// The event raised here reaches uninit through the subscription made in Start.
    /// </summary>
    public virtual void returnToSessionList()
    {
        spinner.gameObject.SetActive(false);
        WebViewObject.send("deselectSession");
        EventManager.trigger("sessionDeselection");
    }

    /// <summary>
    /// The dangling elses bind inward. While the web view should not be visible, and a button or
    /// the panel is active, it deselects the session when there is no winner or the button reads
    /// "REMATCH"; otherwise it runs the pre-win action. With nothing active it skips the animation.
    /// While the web view should be visible it does nothing.
    /// </summary>
    public virtual void onHardBackButton()
    {
        if (!((WebViewObject)UnityEngine.Object.FindObjectOfType(typeof(WebViewObject))).shouldBeVisible)
            if (actionButton.isEnabled || suggestionPanel && suggestionPanel.isShowing)
                if (config.winnerPlayerNumber == -1 || actionButton.buttonText.text == "REMATCH")
                backButton.deselectSession();
            else
                actionButton.onPreWinSequenceBtnPressed();
        else
            EventManager.trigger("skipAnimation");
    }

    /// <summary>
    /// Shows the current scores directly, with no summary or animation. If the game already has a
    /// winner, it instead marks the item done and goes to onRematch. Scores are 0 unless the state
    /// holds exactly two of them.
    /// </summary>
    public virtual void skipReplay()
    {
        int score;
        UnityEngine.Debug.LogWarning("comparison.skipReplay: this.replayManager.currentSessionId:" + replayManager.currentSessionId);
        if (replayManager.currentHistoryItem)
        {
            stasherPlayerNumber = replayManager.currentHistoryItem.state.currentPlayerNumber;
            replayManager.currentHistoryItem.done = true;
            if (replayManager.currentState.winnerNumber != -1)
            {
                replayManager.levelNumber = -1;
                onRematch();
                return;
            }
        }
        updateRoundsLabel();
        foreach (ComparisonUser user in allPlayerObjects)
        {
            if (user.reservedForLoggedInPlayer)
                user.playerNumber = config.loggedInPlayerNumber;
            else
                user.playerNumber = (config.loggedInPlayerNumber + 1) % config.numberOfPlayers;
            StartCoroutine(user.init());
            Transform placeholderTransform = user.transform.Find("UserBackground/PlaceHolder");
            String fbId = replayManager.getFbUserIdByPlayerNumber(user.playerNumber);
            StartCoroutine(fbConnector.displayPlayerImage(fbId, placeholderTransform, new Vector3(0.75f, 0.75f, 1), null));
            if (user.playerNumber == stasherPlayerNumber)
                currentPlayersObject = user;
            if (replayManager.currentState && replayManager.currentState.moonsterScores != null && replayManager.currentState.moonsterScores.Length == 2)
                score = replayManager.currentState.moonsterScores[user.playerNumber];
            else
                score = 0;
            user.updateScore(score, false);
            //first init
            if (leadersObject == null || score > leadersQuantity)
            {
                leadersObject = user;
                leadersQuantity = score;
            }
        }
        // The history is cleared only after the mover and the scores have been read from it.
        replayManager.clearHistory();
        leadersObject.setLeader(true);
    }

    /// <summary>
    /// Fits the header to the aspect ratio. With native 640x960 and target 768x1024, the ratio 1.33
    /// is at most 1.5, so scaledWidth = 768*960/1024 = 720 and the header grows by 80. For a target
    /// taller than 1.5, the width becomes the native width.
    /// </summary>
    public virtual void setHeaderSize()
    {
        float scaledWidth;
        float diff;
        float scaledHeight;
        float nativeWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionWidth;
        float nativeHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionHeight;
        float targetWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.x;
        float targetHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.y;
        if (!(targetHeight / targetWidth <= 1.5f))
        {
            scaledHeight = targetHeight * nativeWidth / targetWidth;
            diff = scaledHeight - nativeHeight;
            header.visibleSize = new Vector3((nativeWidth), header.visibleSize.y, header.visibleSize.z);
            return;
        }
        scaledWidth = (targetWidth * (nativeHeight)) / (targetHeight);
        diff = scaledWidth - (nativeWidth);
        header.visibleSize = new Vector3(header.visibleSize.x + diff, header.visibleSize.y, header.visibleSize.z);
    }

    /// <summary>
    /// Builds the panel only once per screen instance and hides the action button it replaces.
    /// </summary>
    public virtual void setupSuggestionPanel()
    {
        if (!suggestionPanel)
        {
            actionButton.hide();
            suggestionPanel = SuggestionLogic.setupSuggestionPanel();
        }
    }

    /// <summary>
    /// The colour is applied in a callback. With a winner, after the wait the banner hides, gameWin
    /// fires and the end-game sequence starts. Without one, it only raises the missed-banner event,
    /// then hides the message banner.
    /// </summary>
    public virtual IEnumerator showFinishLineBanner()
    {
        string bannerText = null;
        CustomizationLogic.getAppearanceByPlayerNumber(stasherPlayerNumber, (SimpleJSON.JSONNode appearance) =>
            (Color32)(finishLineBanner.color = appearance["primaryBodyColor"].AsColor32), this);
        if (config.winnerPlayerNumber != -1)
        {
            userProfileBar.animateWonGems(finalScores[config.loggedInPlayerNumber]);
            bannerText = "FINISH LINE REACHED!";
            finishLineText.text = bannerText;
            finishLineText.Commit();
            finishLineBanner.gameObject.SetActive(true);
            EventManager.trigger("showingFinishLineBanner", (float)stasherPlayerNumber);
        }
        else
        {
            EventManager.trigger("showFinishLineMissedBanner", (float)stasherPlayerNumber);
            showPlayerLabels();
        }
        yield return new WaitForSeconds(finishLineBannerDuration);
        if (config.winnerPlayerNumber != -1)
        {
            finishLineBanner.gameObject.SetActive(false);
            updateWonGems();
            playEndGameSequence();
            showPlayerLabels();
        }
        else
        {
            EventManager.trigger("hideMessageBanner");
            if (currentStateName == "postTurn")
                userProfileBar.updateXpBar(true);
        }
    }


    /// <summary>
    /// The path joins the level and the phase; for example, level 3 and phase "preTurn" give
    /// "TutorialChapters/MoonsterCoachComparison3preTurn". The result is kept in coach, which
    /// onSequenceDoneOrSkipped tests.
    /// </summary>
    public virtual void showCoachIfExists()
    {
        string mcPrefabName = "TutorialChapters/MoonsterCoachComparison" + FlowManager.getCurrentTutorialLevel();
        mcPrefabName = mcPrefabName + PlayerPrefs.GetString("tutorialPhase");
        coach = CoachManager.spawnCoach(mcPrefabName);
    }
    public virtual void Main() { }
}
