/*
 * Runs the per-turn game flow. Awake resolves scene objects and Start subscribes to input and
 * powerup events. onStartOfTurn resets the turn's pickups, teleports and mine depots, marks the
 * current player's Moonster, and starts a coroutine that hides the loader and raises turnStart.
 * advanceTurn moves to the next player index and counts a round on wrap-around.
 * config.modalPopupActive is shared with ZoomAndPan: onArenaReady sets it, which blocks manual
 * zoom there, and setupMoonstersPowerup clears it.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class TurnLogic : MonoBehaviour
{
    /// <summary>
    /// Backed by currentPlayer, which only updateCurrentPlayerInMoonsters assigns. It is null
    /// before the first lookup, or when no Moonster carries the current number.
    /// </summary>
    public virtual Moonster currentPlayersMoonster
    {
        get
        {
            return this.currentPlayer;
        }
    }
    
    public int currentPlayerNumber = 0;
    
    public int turnNumber = 0;
    
    public EndTurnLogic endTurnLogic = default(EndTurnLogic);
    
    public PowerupManager powerupManager = default(PowerupManager);
    
    public int round = 1;
    
    public int superJackpotChance = 0;
    
    public bool isReadyToPlay = false;
    
    public virtual bool isReplayPlaying
    {
        get
        {
            return this.replayManager ? this.replayManager.isPlaying : false;
        }
    }
    
    /// <summary>
    /// Reset to 1 at each turn start and doubled by every multiply activation.
    /// </summary>
    public int multiplier = 1;
    
    public FinishLine[] finishLines = default(FinishLine[]);
    
    public bool addedAIMinesInDepots = false;
    
    public int numberOfDepotsAiVisits = 0;
    
    public float respawnThreshold = 0;
    
    public AudioClip turnMusic = default(AudioClip);
    
    private Moonster currentPlayer = default(Moonster);
    
    private Config config = default(Config);
    
    private HudManager hudManager = default(HudManager);
    
    private ReplayManager replayManager = default(ReplayManager);
    
    private tk2dBaseSprite loaderGraphic = default(tk2dBaseSprite);
    
    public virtual void Awake()
    {
        this.config = ((Config)(UnityEngine.Object.FindObjectOfType(typeof(Config))));
        this.replayManager = ((ReplayManager)(UnityEngine.Object.FindObjectOfType(typeof(ReplayManager))));
        this.hudManager = ((HudManager)(UnityEngine.Object.FindObjectOfType(typeof(HudManager))));
        this.powerupManager = ((PowerupManager)(UnityEngine.Object.FindObjectOfType(typeof(PowerupManager))));
        // Requires an object named LoaderGraphic with a tk2d sprite; hideLevelLoader later
        // deactivates it.
        this.loaderGraphic = ((tk2dBaseSprite)(UnityEngine.GameObject.Find("LoaderGraphic").GetComponent(typeof(tk2dBaseSprite))));
        this.finishLines = ((FinishLine[])(UnityEngine.Object.FindObjectsOfType(typeof(FinishLine))));
        // Runs once the references are resolved, so overridden fields are in place before any turn
        // logic runs.
        this.config.applyOverrides(this);
        CollectiblePowerup.resetAvailableTypes();
    }
    
    public virtual void Start()
    {
        this.endTurnLogic = ((EndTurnLogic)(UnityEngine.Object.FindObjectOfType(typeof(EndTurnLogic))));
        // Each subscription names its handler method as a string, so these strings have to match
        // the method names below.
        EventManager.subscribe("hardBackButtonPressed", new Boo.Lang.RuntimeCallable(this, this, "onHardBackButton"), this);
        EventManager.subscribe("powerupSelectedDone", new Boo.Lang.RuntimeCallable(this, this, "setupMoonstersPowerup"), this);
        EventManager.subscribe("collectiblePowerupActivated", new Boo.Lang.RuntimeCallable(this, this, "onCollectiblePowerupActivated"), this);
        EventManager.subscribe("multiplyActivated", new Boo.Lang.RuntimeCallable(this, this, "onMultiplyActivated"), this);
    }
    
    public virtual void updateCurrentPlayerInMoonsters(bool isStartOfTurn)
    {
    	// Using -1 when nothing is assigned makes the first call differ from any valid index and
    	// run the search.
    	int currentNumber = default(int);
        Moonster[] allMoonsters = null;
        if (currentPlayer == null)
        {
            currentNumber=-1;
        }
        else
        {
            currentNumber=currentPlayer.playerNumber;
        }
        // Nothing happens, events included, when the stored Moonster already matches the index.
        // For example, a start-of-turn call for the same player as before raises no
        // currentPlayerSet and no HUD refresh.
        if (currentNumber != currentPlayerNumber)
        {
            if (currentPlayer != null)
            {
                currentPlayer.setCurrentPlayer(false);
                currentPlayer = null;
            }
            // Scans every Moonster in the scene and takes the first with the matching number. If
            // none matches, currentPlayer stays null.
            allMoonsters=((Moonster[])(UnityEngine.Object.FindObjectsOfType(typeof(Moonster))));
            int i = 0;
            Moonster[] moonsters = allMoonsters;
            for (int count = moonsters.Length; i < count; i++)
            {
                Moonster moonster = moonsters[i];
                if (moonster.playerNumber == currentPlayerNumber)
                {
                    currentPlayer = moonster;
                    currentPlayer.setCurrentPlayer(true);
                    break;
                }
            }
            // Only start-of-turn calls announce the new player and refresh the HUD; advanceTurn
            // switches the player silently.
            if (isStartOfTurn)
            {
                EventManager.trigger("currentPlayerSet");
                hudManager.refreshHud();
            }
        }
    }
    
    public virtual void onStartOfTurn()
    {
        // Setup runs in this order and isReadyToPlay is set last. The loader coroutine runs only
        // up to its first wait here, so turnStart fires about 0.2 seconds after this method
        // returns.
        this.turnNumber++;
        this.multiplier = 1;
        this.setupExtraPulls();
        CollectiblePowerup.onStartOfTurn();
        this.setupTeleports();
        this.setupMineDepots();
        this.updateCurrentPlayerInMoonsters(true);
        this.StartCoroutine(this.hideLevelLoader());
        this.replayManager.checkMoonstersInitialized();
        this.isReadyToPlay = true;
    }
    
    public virtual void advanceTurn()
    {
        // Wraps the index: with 3 players, player 2 advances to 0. If numberOfPlayers is zero, the
        // integer modulo throws DivideByZeroException.
        this.currentPlayerNumber = ((this.currentPlayerNumber + 1) % this.config.numberOfPlayers);
        this.updateCurrentPlayerInMoonsters(false);
        advanceRound();
    }
    
    public virtual void advanceRound()
    {
        // Counts a round each time play returns to player 0, so with a single player every advance
        // starts a new round.
        if (this.currentPlayerNumber == 0)
        {
            this.round++;
        }
    }
    
    public virtual void setupTeleports()
    {
        int i = 0;
        Teleport[] teleports = this.replayManager.allTeleports;
        for (int count = teleports.Length; i < count; i++)
        {
            Teleport teleport = teleports[i];
            // Every teleport from the replay manager is reactivated and then told to refresh its
            // own state.
            teleport.isActive=true;
            teleport.updateIsActive();
        }
    }
    
    public virtual void setupMineDepots()
    {
        int i = 0;
        MineDepot[] mineDepots = this.replayManager.allMineDepots;
        for (int count = mineDepots.Length; i < count; i++)
        {
            MineDepot mine_depot = mineDepots[i];
            mine_depot.setIsEnabled(false);
        }
    }
    
    public virtual void setupExtraPulls()
    {
        int i = 0;
        ExtraPull[] extra_pulls=((ExtraPull[])(UnityEngine.Object.FindObjectsOfType(typeof(ExtraPull))));
        for (int count = extra_pulls.Length; i < count; i++)
        {
            ExtraPull extra_pull = extra_pulls[i];
            // Only the regular extra pulls are re-armed; those flagged as powerups keep their
            // current availability.
            if (!extra_pull.isPowerup)
            {
                extra_pull.available=true;
            }
        }
    }
    
    /// <summary>
    /// Handler for powerupSelectedDone. It switches the camera's audio to turnMusic when an
    /// AudioSource is present and removes the MiniProfileHolder object.
    /// </summary>
    public virtual void setupMoonstersPowerup()
    {
        AudioSource ambience = ((AudioSource)(Camera.mainCamera.GetComponent(typeof(AudioSource))));
        if (ambience)
        {
            ambience.clip = this.turnMusic;
            ambience.Play();
        }
        UnityEngine.Object.Destroy(UnityEngine.GameObject.Find("MiniProfileHolder"));
        this.config.modalPopupActive = false;
        if (this.finishLines != null)
        {
            updateFinishLines();
        }
    }
    
    public virtual void updateFinishLines()
    {
        int i = 0;
        FinishLine[] lines = this.finishLines;
        for (int count = lines.Length; i < count; i++)
        {
            FinishLine finish_line = lines[i];
            finish_line.updateDoorsState();
        }
    }
    
    public virtual void clearAllMines()
    {
        EventManager.trigger("clearAllMines");
    }
    
    public virtual void clearAllSpawnedGems()
    {
        // Unity defers Destroy until the end of the frame, so the tagged objects still exist for
        // the rest of this frame.
        GameObject[] spawnedGems = UnityEngine.GameObject.FindGameObjectsWithTag("SpawnedGem");
        int i = 0;
        GameObject[] gems = spawnedGems;
        for (int count = gems.Length; i < count; i++)
        {
            UnityEngine.Object.Destroy(gems[i]);
        }
    }
    
    public virtual IEnumerator hideLevelLoader()
    {				
    	Debug.Log("hideLevelLoader");
        if (this.replayManager.currentHistoryItem)
        {
            this.replayManager.currentHistoryItem.distanceTraveled = 0;
        }
        yield return new WaitForSeconds(0.2f);
    				
    	Debug.Log("hideLevelLoader after yield");
        // GetComponentsInChildren also returns the loader's own renderer. Each renderer's object
        // is deactivated after onArenaReady has already raised turnStart.
        Component[] allChildren = this.loaderGraphic.GetComponentsInChildren(typeof(Renderer));
        onArenaReady();
        int i = 0;
        Component[] children = allChildren;
        for (int count = children.Length; i < count; i++)
        {
            if (children[i])
            {
                children[i].gameObject.SetActive(false);
            }
        }
        if (this.loaderGraphic)
        {
            this.loaderGraphic.gameObject.SetActive(false);
        }
    }
    
    public virtual void onArenaReady()
    {
        EventManager.trigger("turnStart");
        EventManager.trigger("showOverlay");
        this.config.modalPopupActive = true;
        FlowManager.setScreenPhase("ready");
    }
    
    public virtual void onHardBackButton()
    {
        // During replay playback the back button ends the replay instead of asking whether to
        // leave.
        if (isReplayPlaying)
        {
            this.replayManager.finishReplay(true);
        }
        else
        {
            showLeaveGameConfirmation();
        }
    }
    
    public virtual void onCollectiblePowerupActivated(PowerupTypes powerupType)
    {
    	int i = default(int);
        Gem gem = null;
        List<int> hits = new List<int>();
        // Nothing is rolled or recorded during replay playback.
        if (isReplayPlaying)
        {
            return;
        }
        if (powerupType == PowerupTypes.SuperJackpot)
        {
            i=0;
            while (i < this.replayManager.allGems.Length)
            {
                gem = this.replayManager.allGems[i];
                // Only gems with a quantity of exactly 1 are eligible, and each rolls on its own:
                // Random.value times 100 must fall below superJackpotChance. With a chance of 25,
                // a roll of 0.2 (20) hits and 0.3 (30) misses; a chance of 0 never hits.
                if (gem.getQuantity() == 1 && !(UnityEngine.Random.value * 100 >= superJackpotChance))
                {
                    gem.activate();
                    gem.isSuperJackpot = true;
                    gem.updateQuantity(10);
                    hits.Add(i);
                }
                i++;
            }
            // The hit indices into allGems are recorded on the current player's ReplayRecorder
            // only when a history item exists. Other powerup types are not handled here.
            if (this.replayManager.currentHistoryItem)
            {
                ((ReplayRecorder)this.currentPlayer.GetComponent(typeof(ReplayRecorder))).createStep(ReplayEventTypes.powerupCollected, PowerupTypes.SuperJackpot, hits.ToArray());
            }
        }
    }
    
    public virtual void onMultiplyActivated()
    {
        // Compounds: two activations in one turn give 4, until onStartOfTurn resets it to 1.
        this.multiplier *= 2;
        int i = 0;
        Gem[] gems = this.replayManager.allGems;
        for (int count = gems.Length; i < count; i++)
        {
            Gem gem =gems[i];
            gem.onMultiplyActivated();
        }
    }
    
    public virtual void addAIMinesInDepots()
    {
        System.Collections.ArrayList visitedDepots = new System.Collections.ArrayList();
        int rnd=default(int);
        MineDepot depot=null;
        // The loop needs this many distinct depots, so capping at the depot count lets it finish.
        // A value of zero or less skips the loop.
        int depotsToVisit = Mathf.Min(this.numberOfDepotsAiVisits, this.replayManager.allMineDepots.Length);
        while (visitedDepots.Count < depotsToVisit)
        {
            // Random.Range with ints excludes the upper bound, so every depot index can be drawn.
            // Repeats are discarded and drawn again.
            rnd=UnityEngine.Random.Range(0,this.replayManager.allMineDepots.Length);
            depot=this.replayManager.allMineDepots[rnd];
            if (!visitedDepots.Contains(depot))
            {
                visitedDepots.Add(depot);
                depot.addAIMines();
            }
        }
    }
    
    public virtual void showLeaveGameConfirmation()
    {
        Debug.Log("Show leave game confirmation");
        // The waiting flag is set before the dialog opens and cleared in the callback for either
        // button.
        TimeManager.setWaitingFor("confirmation", true);
        string[] options = new string[]{"Leave",
                "Cancel"};
        NativeDialogs.Instance.ShowMessageBox(string.Empty,"Are you sure you want to leave the game? Your turn will not be saved",options,false,delegate(string buttonName)
        {
            TimeManager.setWaitingFor("confirmation", false);
            Debug.Log("pressed the " + buttonName + " button");
            if (buttonName == "Leave")
            {
                Debug.Log("Leave Game");
                FlowManager.setScreenPhase("backClicked");
                if (this.config && this.config.passAndPlay)
                {
                    WebViewObject.send("onDeselectPassAndPlay");
                }
                else
                {
                    WebViewObject.send("deselectSession");
                }
                EventManager.trigger("sessionDeselection");
                ((FlowManager)(UnityEngine.Object.FindObjectOfType(typeof(FlowManager)))).onLoadLevelRequest("Comparison");
            }
        });
    }
    
    public virtual void Main()
    {
    }
}
