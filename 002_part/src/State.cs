/*
 * Captures a snapshot of a moonster board so that it can be stored as JSON and later put back onto
 * the scene. save() copies live scene objects (moonsters, gems, extra pulls, mines, spawned gems,
 * bricks, collectible powerups, depots, the power switch and turn data) into parallel arrays.
 * toJSON() or stringify() turns those arrays into text, and load() fills them again from that
 * JSON. apply() then pushes the arrays back onto the scene objects and the turn logic. Awake must
 * run first, because it finds the Config and ReplayManager that every other method uses and sizes
 * the per-player arrays.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

[Serializable]
public class State : MonoBehaviour
{
    /// <summary>
    /// When true, the state stands for a fresh board: toJSON writes only a minimal form, and apply
    /// skips restoring the per-object arrays.
    /// </summary>
    public bool isDefault;
    /// <summary>
    /// Holds -1 when nobody has won; toJSON leaves the key out in that case, and load resets it to
    /// -1 before reading, so the missing key round-trips.
    /// </summary>
    public int winnerNumber;
    /// <summary>
    /// The per-player arrays are indexed by moonster playerNumber, not by scene order, so player
    /// numbers must fall within 0..numberOfPlayers-1.
    /// </summary>
    public Vector3[] moonsterPositions;
    public int[] moonsterAngles;
    public int[] moonsterScores;
    public int[] moonsterPulls;
    public bool[] moonsterShields;
    public bool[] moonsterCocooning;
    /// <summary>
    /// Gem and extra-pull arrays follow the order of replayManager.allGems and allExtraPulls; apply
    /// matches entries back by that same position.
    /// </summary>
    public bool[] gemsAvialability;
    public int[] gemsQuantity;
    public bool[] extraPullAvailability;
    /// <summary>
    /// Kept parallel to mineOwnerNumbers: entry i of each describes the same mine, and an owner of
    /// -1 marks a spot where a mine went off.
    /// </summary>
    public Vector3[] minePositions;
    public int[] mineOwnerNumbers;
    /// <summary>
    /// PowerupTypes.None in a slot means that collectible was unavailable when saved.
    /// </summary>
    public PowerupTypes[] collectiblePowerups;
    public bool[] explodingBrickStates;
    public int currentPlayerNumber;
    public int levelNumber;
    public PowerupTypes[] activePowerups;
    /// <summary>
    /// A value of -1 marks a disabled depot; any other value is the number of deploys left.
    /// </summary>
    public int[] remainingDeploysPerDepot;
    public State previousState;
    public int round;
    public int multiplier;
    public int boostsLeft;
    public Vector3[] spawnedGemPositions;
    /// <summary>
    /// Index into replayManager.allGems where apply should reposition the current moonster; -1
    /// means no repositioning.
    /// </summary>
    public int positionCurrentMoonsterByGemIndex;
    public int positionNonCurrentMoonsterByGemIndex;
    public bool isPostAi;
    /// <summary>
    /// Holds -1 when no action-mode timer was running; a positive value restarts action mode in
    /// apply.
    /// </summary>
    public float remainingTheftTime;
    public bool powerSwitchEnabled;

    private Config config;
    private ReplayManager replayManager;

    public State()
    {
        // These defaults match what resetBoard sets, so a state that is never saved already reads
        // as round 1 with no level and no gem repositioning.
        this.levelNumber = -1;
        this.round = 1;
        this.multiplier = 1;
        this.boostsLeft = 3;
        this.positionCurrentMoonsterByGemIndex = -1;
        this.positionNonCurrentMoonsterByGemIndex = -1;
        this.remainingTheftTime = -1;
    }

    public static State createState()
    {
        // Clones the "State" prefab from Resources and returns its State component; Instantiate
        // runs Awake on an active prefab, so config and the arrays are ready when this returns.
        return (Instantiate(Resources.Load("State") as GameObject) as GameObject).GetComponent(typeof(State)) as State;
    }

    public virtual void Awake()
    {
        // config and replayManager are looked up once here; save, apply and toJSON dereference
        // them without checks.
        this.config = FindObjectOfType(typeof(Config)) as Config;
        this.replayManager = FindObjectOfType(typeof(ReplayManager)) as ReplayManager;

        // The per-player arrays get a fixed length here and are never resized; load and apply loop
        // over these lengths.
        int numberOfPlayers = config.numberOfPlayers;
        this.moonsterPositions = new Vector3[numberOfPlayers];
        this.moonsterAngles = new int[numberOfPlayers];
        this.moonsterScores = new int[numberOfPlayers];
        this.moonsterPulls = new int[numberOfPlayers];
        this.moonsterShields = new bool[numberOfPlayers];
        this.moonsterCocooning = new bool[numberOfPlayers];
        // The variable-length arrays start empty so that toJSON's loops and apply's length checks
        // work before any save or load.
        this.minePositions = new Vector3[0];
        this.collectiblePowerups = new PowerupTypes[0];
        this.activePowerups = new PowerupTypes[0];
        this.remainingDeploysPerDepot = new int[0];
        this.mineOwnerNumbers = new int[0];
        this.spawnedGemPositions = new Vector3[0];
        this.explodingBrickStates = new bool[0];
    }

    public virtual JSONClass toJSON()
    {
        // Builds a JSONClass; a key is left out entirely when its array is empty, which is why
        // load checks each optional key before reading it.
        JSONClass json = new JSONClass();
        
        if(this.isDefault)
        {
            // A default state writes only this minimal form plus the meta fields below; round and
            // level are fixed values here, whatever the fields hold.
            json["isDefault"] = new JSONData(true);
            json["round"] = new JSONData(1);
            json["levelNumber"] = new JSONData(-1);
        }
        else
        {
            if(this.winnerNumber != -1) json["winnerNumber"] = new JSONData(winnerNumber);

            // Moonster variables
            for(int i = 0; i < this.moonsterPositions.Length; i++)
            {
                // Each array key is built one element at a time through SimpleJSON's indexer,
                // which creates the array on the first indexed assignment.
                json["moonsterPositions"][i] = new JSONData(moonsterPositions[i]);
                json["moonsterAngles"][i] = new JSONData(moonsterAngles[i]);
                json["moonsterScores"][i] = new JSONData(moonsterScores[i]);
                json["moonsterShields"][i] = new JSONData(moonsterShields[i]);
                json["moonsterCocooning"][i] = new JSONData(moonsterCocooning[i]);
                json["moonsterPulls"][i] = new JSONData(moonsterPulls[i]);
            }

            // Gems & extra pulls
            for(int i = 0; i < this.gemsAvialability.Length; i++)
            {
                json["gemsAvialability"][i] = new JSONData(this.gemsAvialability[i]);
                // gemsQuantity is written only for indices of gemsAvialability, so the two arrays
                // are expected to share a length.
                json["gemsQuantity"][i] = new JSONData(this.gemsQuantity[i]);
            }
            for(int i = 0; i < this.extraPullAvailability.Length; i++)
            {
                json["extraPullAvailability"][i] = new JSONData(this.extraPullAvailability[i]);
            }

            // Deployable
            for(int i = 0; i < this.remainingDeploysPerDepot.Length; i++)
            {
                json["remainingDeploysPerDepot"][i] = new JSONData(remainingDeploysPerDepot[i]);
            }

            // Mines
            for(int i = 0; i < this.minePositions.Length; i++)
            {
                json["minePositions"][i] = new JSONData(minePositions[i]);
                // mineOwnerNumbers is read at the same index as minePositions and must be at least
                // as long.
                json["mineOwnerNumbers"][i] = new JSONData(mineOwnerNumbers[i]);
            }

            // Spawned gems
            for(int i = 0; i < this.spawnedGemPositions.Length; i++)
            {
                json["spawnedGemPositions"][i] = new JSONData(spawnedGemPositions[i]);
            }

            // Map collectible powerups
            for (int i = 0; i < collectiblePowerups.Length; i++)
            {
                // Powerup types are stored by name; load converts them back through
                // PowerupManager.getPowerupTypeByName.
                json["collectiblePowerups"][i] = new JSONData(collectiblePowerups[i].ToString());
            }

            // Active powerups
            for (int i = 0; i < activePowerups.Length; i++)
            {
                json["activePowerups"][i] = new JSONData(activePowerups[i].ToString());
            }

            // Exploding brick states
            for(int i = 0; i < this.explodingBrickStates.Length; i++)
            {
                json["explodingBrickStates"][i] = new JSONData(explodingBrickStates[i]);
            }

            json["round"] = new JSONData(round);
            json["levelNumber"] = new JSONData(levelNumber);
        }

        json["currentPlayerNumber"] = new JSONData(currentPlayerNumber);
        json["boostsLeft"] = new JSONData(boostsLeft);
        // gameCounter comes from the ReplayManager rather than from this state, and load does not
        // read it back.
        json["gameCounter"] = new JSONData(replayManager.gameCounter);
        json["positionCurrentMoonsterByGemIndex"] = new JSONData(positionCurrentMoonsterByGemIndex);
        json["positionNonCurrentMoonsterByGemIndex"] = new JSONData(positionNonCurrentMoonsterByGemIndex);
        json["isPostAi"] = new JSONData(isPostAi);
        json["remainingTheftTime"] = new JSONData(remainingTheftTime);
        // The key is spelled "mutliplier", and load reads that same spelling; renaming it on one
        // side only would lose the multiplier.
        json["mutliplier"] = new JSONData(multiplier);
        json["powerSwitchEnabled"] = new JSONData(powerSwitchEnabled);

        return json;
    }

    public virtual string stringify()
    {
        // Serializes through toJSON, so the same default/non-default branching applies.
        return this.toJSON().ToString();
    }

    public virtual void load(JSONClass json)
    {
        // Reset first, so that JSON without a winnerNumber key leaves no winner from an earlier
        // load.
        this.winnerNumber = -1;

        // Only the presence of the isDefault key is checked, not its value; for a default state
        // the board arrays keep their current contents.
        if(json.HasKey("isDefault")) this.isDefault = true;
        else
        {
            this.isDefault = false;
            if(json.HasKey("winnerNumber")) this.winnerNumber = json["winnerNumber"].AsInt;
            // Moonster variables
            for(int i = 0; i < this.moonsterPositions.Length; i++)
            {
                this.moonsterPositions[i] = json["moonsterPositions"][i].AsVector3;
                this.moonsterAngles[i] = json["moonsterAngles"][i].AsInt;
                this.moonsterScores[i] = json["moonsterScores"][i].AsInt;

                // New settings, need to check for them
                if (json["moonsterShields"] != null)
                    this.moonsterShields[i] = json["moonsterShields"][i].AsBool;
                if (json["moonsterCocooning"] != null)
                    this.moonsterCocooning[i] = json["moonsterCocooning"][i].AsBool;
                this.moonsterPulls[i] = json["moonsterPulls"][i].AsInt;
            }

            // Gems & extra pulls
            int gemAndExtraPullLength = json["gemsAvialability"].AsArray.Count;
            this.gemsAvialability = new bool[gemAndExtraPullLength];
            this.gemsQuantity = new int[gemAndExtraPullLength];
            for(int i = 0; i < gemAndExtraPullLength; i++)
            {
                this.gemsAvialability[i] = json["gemsAvialability"][i].AsBool;
                this.gemsQuantity[i] = json["gemsQuantity"][i].AsInt;
            }
            int extraPullAvailablilityLength = json["extraPullAvailability"].AsArray.Count;
            this.extraPullAvailability = new bool[extraPullAvailablilityLength];
            for(int i = 0; i < extraPullAvailablilityLength; i++)
            {
                this.extraPullAvailability[i] = json["extraPullAvailability"][i].AsBool;
            }

            // Deployable
            if(json["remainingDeploysPerDepot"] != null)
            {
                // When this key is absent, remainingDeploysPerDepot keeps whatever it held before
                // this call; the mine, spawned-gem and brick blocks below behave the same way.
                this.remainingDeploysPerDepot = new int[json["remainingDeploysPerDepot"].Count];

                for(int i = 0; i < json["remainingDeploysPerDepot"].Count; i++) this.remainingDeploysPerDepot[i] = json["remainingDeploysPerDepot"][i].AsInt;
            }

            // Mines
            if(json["minePositions"] != null)
            {
                // Both mine arrays are sized from minePositions, and owner numbers are read index
                // by index alongside the positions.
                this.minePositions = new Vector3[json["minePositions"].Count];
                this.mineOwnerNumbers = new int[json["minePositions"].Count];

                for(int i = 0; i < json["minePositions"].Count; i++)
                {
                    this.minePositions[i] = json["minePositions"][i].AsVector3;
                    this.mineOwnerNumbers[i] = json["mineOwnerNumbers"][i].AsInt;
                }
            }

            // Spawned Gems
            if(json["spawnedGemPositions"] != null)
            {
                this.spawnedGemPositions = new Vector3[json["spawnedGemPositions"].Count];

                for(int i = 0; i < json["spawnedGemPositions"].Count; i++) this.spawnedGemPositions[i] = json["spawnedGemPositions"][i].AsVector3;
            }

            // Exploding bricks
            if(json["explodingBrickStates"] != null)
            {
                this.explodingBrickStates = new bool[json["explodingBrickStates"].Count];

                for(int i = 0; i < json["explodingBrickStates"].Count; i++) this.explodingBrickStates[i] = json["explodingBrickStates"][i].AsBool;
            }

            // Collectible powerups & active powerups
            if (json.HasKey("collectiblePowerups"))
            {
                // Unlike the blocks above, a missing powerup key resets its array to empty rather
                // than keeping the old contents.
                int length = json["collectiblePowerups"].AsArray.Count;
                this.collectiblePowerups = new PowerupTypes[length];

                for (int i = 0; i < length; i++) collectiblePowerups[i] = PowerupManager.getPowerupTypeByName(json["collectiblePowerups"][i].Value);
            }
            else collectiblePowerups = new PowerupTypes[0];
            if (json.HasKey("activePowerups"))
            {
                JSONArray activePowerupsArray = json["activePowerups"].AsArray;
                int length = activePowerupsArray.Count;
                this.activePowerups = new PowerupTypes[length];

                for (int i = 0; i < length; i++) this.activePowerups[i] = PowerupManager.getPowerupTypeByName(activePowerupsArray[i].Value);
            }
            else activePowerups = new PowerupTypes[0];
            
            this.levelNumber = json["levelNumber"].AsInt;
            this.round = json["round"].AsInt;
        }
        
        // Meta data
        this.currentPlayerNumber = json["currentPlayerNumber"].AsInt;
        this.boostsLeft = json["boostsLeft"].AsInt;
        // Both gem indices are read only when the first key exists; otherwise they keep their
        // values, -1 from the constructor or from save.
        if(json.HasKey("positionCurrentMoonsterByGemIndex"))
        {
            this.positionCurrentMoonsterByGemIndex = json["positionCurrentMoonsterByGemIndex"].AsInt;
            this.positionNonCurrentMoonsterByGemIndex = json["positionNonCurrentMoonsterByGemIndex"].AsInt;
        }
        this.isPostAi = json["isPostAi"].AsBool;
        // A missing key reads as 0 here, and apply treats 0 like a finished timer, not like -1.
        this.remainingTheftTime = json["remainingTheftTime"].AsFloat;
        this.multiplier = json["mutliplier"].AsInt;
        this.powerSwitchEnabled = json["powerSwitchEnabled"].AsBool;
    }

    /// <summary>
    /// Copies the live scene into the arrays; apply, toJSON and stringify then work only from these
    /// copies.
    /// </summary>
    public virtual void save()
    {
        int playerNumber;
        int index;
        int mineIndex;
        int gemIndex;
        int brickIndex;
        Mine[] mines = null;
        GameObject[] spawnedGems = null;
        ExplodingBrick[] explodingBricks = FindObjectsOfType<ExplodingBrick>();

        // Get the moonster object
        Moonster currentMoonster = null;

        PowerSwitch powerSwitch = (PowerSwitch)FindObjectOfType(typeof(PowerSwitch));

        // In the tutorial, only the current player comes from TutorialLogic's active moonster;
        // round, multiplier, level, boosts and active powerups keep their previous values.
        if(this.config.tutorial) this.currentPlayerNumber = (FindObjectOfType(typeof(TutorialLogic)) as TutorialLogic).activeMoonster.playerNumber;
        else
        {
            this.currentPlayerNumber = this.replayManager.turnLogic.currentPlayerNumber;
            this.round = this.replayManager.turnLogic.round;
            this.multiplier = this.replayManager.turnLogic.multiplier;
            // Takes the level number from the scene name, e.g. "Level12" becomes "12" and then 12;
            // if parsing fails, TryParse sets levelNumber to 0.
            int.TryParse(Application.loadedLevelName.Replace("Level", string.Empty), out this.levelNumber);
            currentMoonster = this.replayManager.getMoonsterByPlayerNumber(currentPlayerNumber);
            // Set to -1 first, so it keeps the meaning "no timer" unless the current moonster has
            // an action-mode timer to read.
            this.remainingTheftTime = -1;
            if(currentMoonster)
            {
                this.boostsLeft = currentMoonster.remainingBoosts;
                this.activePowerups = currentMoonster.activePowerups.ToArray();
                if (currentMoonster.pullBar.actionModeTimer) this.remainingTheftTime = currentMoonster.pullBar.actionModeTimer.remainingTime;
            }
            else
            {
                // Falls back to 3 boosts and no active powerups when no moonster matches the
                // current player number.
                this.boostsLeft = 3;
                this.activePowerups = new PowerupTypes[0];
            }
        }
        
        this.isDefault = false;

        // Called before iterating allMoonsters; apply does the same before reading them.
        replayManager.checkMoonstersInitialized();

        // Moonster variables
        this.winnerNumber = -1;
        foreach(Moonster moonster in this.replayManager.allMoonsters)
        {
            playerNumber = moonster.playerNumber;
            moonsterPositions[playerNumber] = moonster.transform.localPosition;
            // The z rotation is truncated to an int, e.g. 270.6 degrees is stored as 270.
            this.moonsterAngles[playerNumber] = (int)moonster.transform.localEulerAngles.z;
            this.moonsterScores[playerNumber] = moonster.quantity;
            this.moonsterPulls[playerNumber] = moonster.remainingPulls;
            this.moonsterShields[playerNumber] = moonster.shield;
            this.moonsterCocooning[playerNumber] = moonster.isCocooned;
            // If several moonsters are winners, the one iterated last ends up as winnerNumber.
            if(moonster.isWinner) this.winnerNumber = playerNumber;
        }

        // Gems & extra pulls
        index = 0;
        // The gem arrays are rebuilt to allGems' length each save, in the enumeration order apply
        // later uses to match them back.
        int gemAndExtraPullLength = this.replayManager.allGems.Length;
        this.gemsAvialability = new bool[gemAndExtraPullLength];
        this.gemsQuantity = new int[gemAndExtraPullLength];
        foreach(Gem gem in this.replayManager.allGems)
        {
            this.gemsAvialability[index] = gem.available;
            this.gemsQuantity[index] = gem.quantity;
            index++;
        }
        index = 0;
        int extraPullAvailablilityLength = this.replayManager.allExtraPulls.Length;
        this.extraPullAvailability = new bool[extraPullAvailablilityLength];
        foreach(ExtraPull extraPull in this.replayManager.allExtraPulls)
        {
            this.extraPullAvailability[index] = extraPull.available;
            index++;
        }

        // Mines
        if(FindObjectsOfType(typeof(Mine)).Length > 0)
        {
            mines = FindObjectsOfType(typeof(Mine)) as Mine[];
            this.minePositions = new Vector3[mines.Length];
            this.mineOwnerNumbers = new int[mines.Length];
            mineIndex = 0;
            foreach(Mine mine in mines)
            {
                this.minePositions[mineIndex] = mine.transform.localPosition;
                this.mineOwnerNumbers[mineIndex] = mine.ownerNumber;
                mineIndex++;
            }
        }
        // Spawned gems are found by the "SpawnedGem" tag, not by component type, and only their
        // local positions are kept.
        if(GameObject.FindGameObjectsWithTag("SpawnedGem").Length > 0)
        {
            spawnedGems = GameObject.FindGameObjectsWithTag("SpawnedGem");
            this.spawnedGemPositions = new Vector3[spawnedGems.Length];
            gemIndex = 0;
            foreach(GameObject spawnedGem in spawnedGems)
            {
                this.spawnedGemPositions[gemIndex] = spawnedGem.transform.localPosition;
                gemIndex++;
            }
        }

        // Exploding bricks
        if(explodingBricks.Length > 0)
        {
            this.explodingBrickStates = new bool[explodingBricks.Length];
            brickIndex = 0;
            foreach(ExplodingBrick explodingBrick in explodingBricks)
            {
                // Brick states are saved in FindObjectsOfType order, and apply maps them back by
                // index over a fresh call of the same kind.
                this.explodingBrickStates[brickIndex] = explodingBrick.isDestoryed;
                brickIndex++;
            }
        }

        // Powerups & collectible powerups
        if (this.replayManager.allCollectiblePowerups.Length > 0)
        {
            this.collectiblePowerups = new PowerupTypes[this.replayManager.allCollectiblePowerups.Length];
            index = 0;
            foreach (CollectiblePowerup collectiblePowerup in this.replayManager.allCollectiblePowerups)
            {
                // Taken collectibles are written as None so that apply can disable them on redo.
                if (collectiblePowerup.available) this.collectiblePowerups[index] = collectiblePowerup.powerupType;
                else this.collectiblePowerups[index] = PowerupTypes.None;
                index++;
            }
        }
        
        // Depots
        if (this.replayManager.allMineDepots.Length > 0)
        {
            this.remainingDeploysPerDepot = new int[this.replayManager.allMineDepots.Length];
            index = 0;
            foreach(MineDepot depot in this.replayManager.allMineDepots)
            {
                // Disabled depots are written as -1; apply's redo branch disables a depot when it
                // reads -1.
                if (depot.isEnabled) this.remainingDeploysPerDepot[index] = depot.numOfRemainingDeploys;
                else this.remainingDeploysPerDepot[index] = -1;
                index++;
            }
        }

        // Without a PowerSwitch in the scene, powerSwitchEnabled keeps its earlier value.
        if (powerSwitch) this.powerSwitchEnabled = powerSwitch.isEnabled;

        // Reset
        this.positionCurrentMoonsterByGemIndex = -1;
        this.positionNonCurrentMoonsterByGemIndex = -1;
        this.isPostAi = false;
    }

    public virtual void resetBoard()
    {
        // Marks the state as a fresh board; the arrays are left as they are, since toJSON and
        // apply ignore them when isDefault is set.
        this.isDefault = true;
        this.round = 1;
        this.levelNumber = -1;
        this.positionCurrentMoonsterByGemIndex = -1;
        this.positionNonCurrentMoonsterByGemIndex = -1;
        this.multiplier = 1;
    }

    /// <summary>
    /// A plain apply is the non-redo path, which also hands turn ownership and round to the turn
    /// logic.
    /// </summary>
    public virtual void apply() { this.apply(false); }

    public virtual void apply(bool redo)
    {
        // In the tutorial only a redo applies the state; a normal apply returns before touching
        // anything.
        if(this.config.tutorial && !redo) return;

        int playerNumber;
        int index;
        Moonster currentMoonster = null;
        Moonster otherMoonster = null;
        // Maps player 0 to 1 and player 1 to 0; it picks whose shield decides, further down,
        // whether exploded mines scatter gems.
        int otherPlayerNumber = 1 - currentPlayerNumber;
        ExplodingBrick[] explodingBricks = FindObjectsOfType<ExplodingBrick>();
        Gem gem = null;

        PowerSwitch powerSwitch = (PowerSwitch)FindObjectOfType(typeof(PowerSwitch));

        this.replayManager.checkMoonstersInitialized();

        // Per-object restoration is skipped for default states; the repositioning and turn-logic
        // steps below still run.
        if(!this.isDefault)
        {
            // Moonster stuff
            foreach(Moonster moonster in this.replayManager.allMoonsters)
            {
                playerNumber = moonster.playerNumber;
                // The trail renderer is switched off before moonsters are moved, which keeps a
                // trail from being drawn across the jump.
                moonster.trail.renderer.enabled = false;

                // Vector3.zero counts as "no saved position", so the moonster stays where it is.
                if(this.moonsterPositions[playerNumber] != Vector3.zero) moonster.transform.localPosition = this.moonsterPositions[playerNumber];

                Vector3 moonsterEulerAngles = moonster.transform.localEulerAngles;
                moonsterEulerAngles.z = this.moonsterAngles[playerNumber];
                moonster.transform.localEulerAngles = moonsterEulerAngles;
                moonster.setQuantity(this.moonsterScores[playerNumber]);
                moonster.remainingPulls = this.moonsterPulls[playerNumber];
                moonster.updatePullbar();
                moonster.isWinner = false;
                // Cocooning runs as a coroutine started on this State, so it may finish after
                // apply returns.
                StartCoroutine(moonster.setCocooned(this.moonsterCocooning[playerNumber]));

                if(this.currentPlayerNumber == playerNumber)
                {
                    currentMoonster = moonster;
                    currentMoonster.activePowerups = new List<PowerupTypes>(this.activePowerups);
                    currentMoonster.updatePowerups();

                    // A running timer restarts with extra seconds from config, e.g. 2.5 seconds
                    // saved plus extraSecondsOnRedo of 1 gives 3.5.
                    if(this.remainingTheftTime > 0) currentMoonster.pullBar.activateActionMode(this.remainingTheftTime + this.config.extraSecondsOnRedo);
                    else if(currentMoonster.inActionMode)
                    {
                        // With no positive time left but the moonster still in action mode, -1
                        // stops the timer and raises "actionModeDeactivated", while any other
                        // value such as 0 finishes it instead.
                        if(this.remainingTheftTime == -1) 
                        {
                            currentMoonster.pullBar.actionModeTimer.stop();
                            EventManager.trigger("actionModeDeactivated");
                        }
                        else currentMoonster.pullBar.actionModeTimer.finish();
                    }
                }
                else
                {
                    otherMoonster = moonster;
                    // Shields are only switched on here; a saved false does not remove an active
                    // shield.
                    if(this.moonsterShields[playerNumber]) moonster.enableShield();
                }
                
                (moonster.GetComponent(typeof(ReplayRecorder)) as ReplayRecorder).resetPreviousPosition();

                moonster.show();
            }
            
            // Gems
            index = 0;
            foreach(Gem g in this.replayManager.allGems)
            {
                // Stops at the saved length, so scene gems beyond it keep their current state.
                if(index >= this.gemsAvialability.Length) break;
                g.available = this.gemsAvialability[index];
                // Available and unavailable gems are put on layers 11 and 9 respectively.
                if(g.available) g.gameObject.layer = 11;
                else g.gameObject.layer = 9;
                g.updateQuantity(this.gemsQuantity[index]);
                index++;
            }
            index = 0;
            foreach(ExtraPull extraPull in this.replayManager.allExtraPulls)
            {
                if(index >= this.extraPullAvailability.Length) break;
                extraPull.available = this.extraPullAvailability[index];
                index++;
            }

            // Collectible powerups
            if (redo)
            {
                index = 0;
                foreach (CollectiblePowerup collectiblePowerup in this.replayManager.allCollectiblePowerups)
                {
                    if (index >= this.collectiblePowerups.Length) break;
                    if (this.collectiblePowerups[index] == PowerupTypes.None) collectiblePowerup.setEnabled(false);
                    else
                    {
                        collectiblePowerup.setType(this.collectiblePowerups[index]);
                        collectiblePowerup.setEnabled(true);
                    }
                    index++;
                }   
            }
            
            // Depots
            if (redo)
            {
                index = 0;
                foreach(MineDepot depot in this.replayManager.allMineDepots)
                {
                    if(index >= this.remainingDeploysPerDepot.Length) break;
                    // -1 disables the depot; otherwise it is re-enabled, its deploy count set, and
                    // checkIfFull run so it reflects the new count.
                    if (this.remainingDeploysPerDepot[index] == -1) depot.setIsEnabled(false);
                    else
                    {
                        depot.setIsEnabled(true);
                        depot.numOfRemainingDeploys = this.remainingDeploysPerDepot[index];
                        depot.checkIfFull();
                    }
                    index++;
                }

                if(powerSwitch) powerSwitch.isEnabled = this.powerSwitchEnabled;
            }
        }

        // Repositions by index into allGems; currentMoonster and otherMoonster are only assigned
        // by the moonster loop, which runs for non-default states.
        if(this.positionNonCurrentMoonsterByGemIndex != -1)
        {
            gem = this.replayManager.allGems[this.positionNonCurrentMoonsterByGemIndex];
            otherMoonster.reposition(gem.transform.position);
        }
        if(this.positionCurrentMoonsterByGemIndex != -1)
        {
            gem = this.replayManager.allGems[this.positionCurrentMoonsterByGemIndex];
            currentMoonster.reposition(gem.transform.position);
        }
        if(this.replayManager.turnLogic)
        {
            // All existing mines and spawned gems are cleared first, so the lists below rebuild
            // them from scratch and do not add to them.
            this.replayManager.turnLogic.clearAllMines();
            this.replayManager.turnLogic.clearAllSpawnedGems();

            if(!this.isDefault && this.minePositions != null && this.minePositions.Length > 0)
            {
                Mine mine = null;
                for(int i = 0; i < this.minePositions.Length; i++)
                {
                    // Only entries with an owner become mines; an owner of -1 instead scatters 30
                    // gems at that spot, unless the other player's saved shield is on.
                    if(this.mineOwnerNumbers[i] != -1)
                    {
                        // Mines are created from the "Mine" prefab in Resources, and updateParent
                        // runs before the position is set, since the position is then set in the
                        // new parent's space.
                        mine = (Instantiate(Resources.Load("Mine") as GameObject) as GameObject).GetComponent(typeof(Mine)) as Mine;
                        mine.ownerNumber = this.mineOwnerNumbers[i];

                        mine.updateParent();
                        // A zero position means the mine is placed under its owner: x and y are
                        // copied from the owner's world position, z is kept, and the z rotation is
                        // random.
                        if(this.minePositions[i] == Vector3.zero)
                        {
                            Vector3 ownerPosition = this.replayManager.getMoonsterByPlayerNumber(mine.ownerNumber).transform.position;
                            Vector3 minePosition = mine.transform.position;
                            minePosition.x = ownerPosition.x;
                            minePosition.y = ownerPosition.y;
                            mine.transform.position = minePosition;
                            Vector3 mineEulerAngles = mine.transform.localEulerAngles;
                            // Random.Range with integers excludes its upper bound, so the angle is
                            // a whole number from 0 to 360.
                            mineEulerAngles.z = UnityEngine.Random.Range(0,361);
                            mine.transform.localEulerAngles = mineEulerAngles;

                            // The addedAIMinesInDepots flag lets addAIMinesInDepots run only once
                            // per turn-logic object, even when several mines take this path.
                            if(!this.replayManager.turnLogic.addedAIMinesInDepots)
                            {
                                this.replayManager.turnLogic.addedAIMinesInDepots = true;
                                this.replayManager.turnLogic.addAIMinesInDepots();
                            }
                        }
                        else mine.transform.localPosition = this.minePositions[i];

                        // The mine's layer is picked by owner number from LayerManager.Mine.
                        mine.gameObject.layer = LayerManager.Mine[mine.ownerNumber];
                    }
                    else if(!this.moonsterShields[otherPlayerNumber]) Mine.spawnGems(this.minePositions[i], 30);
                }
            }


            if(!this.isDefault && this.spawnedGemPositions != null && this.spawnedGemPositions.Length > 0)
            {
                Gem spawnedGem = null;
                for(int i = 0; i < this.spawnedGemPositions.Length; i++)
                {
                    // Each saved position gets a newly spawned gem, since every earlier one was
                    // cleared above.
                    spawnedGem = Gem.spawnGem();
                    spawnedGem.transform.localPosition = this.spawnedGemPositions[i];
                }
            }

            if(!this.isDefault && this.explodingBrickStates != null && this.explodingBrickStates.Length > 0)
            {
                index = 0;
                
                // Maps saved brick states to bricks by index, so the scene must hold the same
                // bricks, found in the same order, as when the state was saved.
                foreach(ExplodingBrick explodingBrick in explodingBricks)
                {
                    if(this.explodingBrickStates[index]) explodingBrick.hide();
                    else explodingBrick.show();
                    index++;
                }
            }


            // The multiplier is restored on every apply, redo or not, as long as turn logic
            // exists.
            this.replayManager.turnLogic.multiplier = this.multiplier;

            if(!redo)
            {
                // Only a plain apply hands the turn back: current player, round (1 for a default
                // board), extra pulls and teleports.
                this.replayManager.turnLogic.currentPlayerNumber = this.currentPlayerNumber;
                this.replayManager.turnLogic.updateCurrentPlayerInMoonsters(true);

                if(this.isDefault) this.replayManager.turnLogic.round = 1;
                else this.replayManager.turnLogic.round = this.round;

                this.replayManager.turnLogic.setupExtraPulls();
                this.replayManager.turnLogic.setupTeleports();

                // Stuff that wouldn't get set because of the missing init call
                if(this.replayManager.isReplayPending()) this.replayManager.turnLogic.setupMoonstersPowerup();
            }
            else
            {
                // On redo, boosts are restored only when the current moonster holds the Booster
                // powerup, and the powerup counter is refreshed to match.
                if (currentMoonster.hasPowerup(PowerupTypes.Booster))
                {
                    currentMoonster.remainingBoosts = this.boostsLeft;
                    (FindObjectOfType(typeof(PowerupCounter)) as PowerupCounter).updateCounter();
                }
            }
            if(this.replayManager.turnLogic.finishLines != null)
                this.replayManager.turnLogic.updateFinishLines();

            // Clears the modal-popup flag once turn logic has been updated.
            this.config.modalPopupActive = false;
        }
    }
}
