/*
 * Drives whole arena turns and asserts what each powerup does once collected, along with the
 * overview's deal and spin again, the slot machine and teleports. Scene setup hangs on
 * Engine.levelLoading: collectibles, powerupScene and the teleport test add handlers that build
 * objects when a scene named Level… loads, so they must be registered before Arena.enter. myTurn
 * chains start, unlock, those handlers, entry and the overview's presses, and returns player 1's
 * moonster; collect then touches the dealt collectible or one forced to a type. Each test runs
 * inside a Play, which puts static state back first, and most end by asserting nothing was logged
 * as an error.
 */
using System;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// J10: the powerups of an arena turn: the overview's shuffle and spin again, the powerup slot
// machine, and each powerup's effect from the code that grants it; the rules they rest on: the
// deal and reshuffle of collectibles, mine ownership and damage.
public class PowerupTests {
	/// <summary>The server has unlocked these content items for the player.</summary>
	static void unlock(params string[] ids) {
		// Sets isUnlocked on each content item whose id is among ids; ids not in the content are
		// ignored, and with none given nothing changes.
		foreach (JSONNode item in ContentManager.getAllItems().Childs) if (ids.Contains((string)item["id"])) item["isUnlocked"] = new JSONData(true);
	}

	/// <summary>Random collectible powerups on the playground, each with its shuffle background; the overview gets raffle sounds.</summary>
	static void collectibles(int count) {
		// Runs on each later load of a scene whose name starts with Level, so it has to be added
		// before Arena.enter; the Loader scene is skipped.
		Engine.levelLoading += level => {
			if (!level.StartsWith("Level")) return;
			Transform playground = GameObject.Find("Playground").transform;
			for (int i = 0; i < count; i++) {
				GameObject go = Arena.obj("Collectible" + i, playground, typeof(SphereCollider), typeof(tk2dSprite));
				// Collectibles sit 300 apart on one row: with count 3 they land at x -300, 0 and
				// 300, all at y 300.
				go.transform.localPosition = new Vector3(-300 + 300 * i, 300, 0);
				Arena.obj("PowerupBackground", go.transform, typeof(tk2dSprite));
				CollectiblePowerup power = go.AddComponent<CollectiblePowerup>();
				power.isRandom = true;
				power.shuffleDruation = 0.2f;
				power.delayBetweenShuffle = 0.02f;
				// One clip per PowerupTypes name, "Announcer_" plus the name, so whatever type is
				// dealt has a clip with its name.
				power.announcerSounds = Enum.GetNames(typeof(PowerupTypes)).Select(type => new AudioClip { name = "Announcer_" + type }).ToArray();
			}
			// One raffle slot per collectible; new AudioClip[count] leaves every entry null.
			GameObject.Find("Overview").GetComponent<OverviewLayer>().raffleSounds = new AudioClip[count];
		};
	}

	/// <summary>
	/// What the powerups look up in the arena: music on the camera, the boost counter, the crater, a
	/// mine depot and a power switch; the moonsters get a face (for the ghost's look), a ghost timer
	/// and a booster; the extra pull is metal for the magnet.
	/// </summary>
	static void powerupScene(string level) {
		if (!level.StartsWith("Level")) return;
		// Camera.main finds the camera Play's scene handler tags MainCamera.
		Camera.main.gameObject.AddComponent<AudioSource>();
		Transform playground = GameObject.Find("Playground").transform;
		// The counter hangs from the playground's parent, not the playground; PowerupCounterLabel
		// is the text the booster test reads for the boosts left.
		GameObject counter = Arena.obj("PowerupCounter", playground.parent, typeof(tk2dSprite));
		Arena.obj("PowerupIcon", counter.transform, typeof(tk2dSprite));
		Arena.obj("PowerupCounterLabel", counter.transform, typeof(tk2dTextMesh));
		counter.AddComponent<PowerupCounter>();
		// Only looked up by the thief's overlay.
		Arena.obj("Crater", playground, typeof(RectangleCrater)).GetComponent<RectangleCrater>().enabled = false;
		// Two deploys per turn; the mines test expects this single depot to be enabled as soon as
		// Mines is collected.
		Arena.obj("MineDepot", playground, typeof(tk2dSprite), typeof(SphereCollider), typeof(MineDepot)).GetComponent<MineDepot>().deploysPerTurn = 2;
		GameObject powerSwitch = Arena.obj("PowerSwitch", playground, typeof(BoxCollider));
		Arena.obj("PowerSwitchButton", powerSwitch.transform, typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		Arena.obj("PowerSwitchDoors", powerSwitch.transform, typeof(tk2dSprite), typeof(tk2dSpriteAnimator));
		powerSwitch.AddComponent<PowerSwitch>();
		// Each moonster's MoonsterAppearance is destroyed and added anew after Texture and Face
		// exist, so the new component starts with those children present.
		foreach (Moonster m in Object.FindObjectsOfType<Moonster>()) {
			Arena.obj("Texture", m.transform, typeof(tk2dSprite));
			Arena.obj("Face", m.transform, typeof(tk2dSprite));
			Object.DestroyImmediate(m.GetComponent<MoonsterAppearance>());
			m.gameObject.AddComponent<MoonsterAppearance>();
			m.gameObject.AddComponent<ToggleTimer>();
			// The booster test asserts that a tap adds more than 200 to the moving moonster's x
			// velocity with this intensity of 300.
			m.gameObject.AddComponent<Booster>().boostIntensity = 300;
		}
		Object.FindObjectOfType<ExtraPull>().gameObject.AddComponent<Metal>();
	}

	/// <summary>Player 1's turn in Level201 with the powerup scene, one random collectible and these items unlocked, past the overview.</summary>
	static Moonster myTurn(Play play, string settings, string session, params string[] unlocked) {
		// settings goes to Arena.start as a text fragment that begins with a comma, or is empty.
		Arena.start(play, settings);
		unlock(unlocked);
		collectibles(1);
		Engine.levelLoading += powerupScene;
		// A null session falls back to Arena.session(1); tests that need gems or a rich rival pass
		// their own.
		Arena.enter(play, session ?? Arena.session(1));
		// What the arena's entry logged before the turn (no pictures without network, no Comparison scene) is not the powerups'.
		play.errors.Clear();
		Arena.play();
		// With a collectible dealt, the first press shuffles and the second one plays.
		if (Object.FindObjectOfType<Config>().overviewActive) {
			// The 1.5 s wait lets the shuffle started by the first press finish before the second
			// press starts the turn.
			Engine.run(1.5f);
			Arena.play();
		}
		return Arena.moonster(1);
	}

	/// <summary>The current moonster collects the playground's collectible, as dealt or set to a type.</summary>
	static void collect(Moonster me, PowerupTypes type = PowerupTypes.Undefined) {
		// collectibles(1) dealt exactly one; with Undefined its dealt type is kept, otherwise
		// setType and setEnabled(true) force the given type even if the deal left it unavailable.
		CollectiblePowerup power = Object.FindObjectOfType<CollectiblePowerup>();
		if (type != PowerupTypes.Undefined) {
			power.setType(type);
			power.setEnabled(true);
		}
		Arena.touch(power, me);
		// touch must hand the powerup over at once: its type is among the moonster's active
		// powerups right after.
		Assert.Contains(power.powerupType, me.activePowerups);
	}

	/// <summary>
	/// Both checks are needed: powers.All(shown) stays false while any collectible is unavailable
	/// or still off layer 0.
	/// </summary>
	static bool shown(CollectiblePowerup power) { return power.available && power.gameObject.layer == 0; }

	[Fact]
	public void theOverviewShufflesTheCollectiblesSpinsAgainForCoinsThenStartsTheTurn() {
		using (Play play = new Play()) {
			Arena.start(play, ",\"spinAgainPrice\":300");
			unlock("powerup_Multiply", "powerup_Mines", "powerup_Shield", "powerup_SuperJackpot");
			collectibles(3);
			play.page("{\"what\":\"currentBalance\",\"data\":1000}");
			Arena.enter(play, Arena.session(1));
			play.errors.Clear();
			CollectiblePowerup[] powers = Object.FindObjectsOfType<CollectiblePowerup>();
			// Newly unlocked types are dealt first.
			PowerupTypes[] dealt = powers.Select(p => p.powerupType).OrderBy(t => t).ToArray();
			Assert.Equal(new[] { PowerupTypes.Shield, PowerupTypes.Mines, PowerupTypes.SuperJackpot }, dealt);
			Transform arena = GameObject.Find("Arena").transform;
			GameObject action = arena.Find("ActionButton").gameObject, spinAgain = arena.Find("SpinAgainButton").gameObject;
			Engine.run(0.3f);
			// The button first offers shufflePowers; a click returns true and hides it until, 2 s
			// later, it offers powerupSelectedDone.
			Assert.Equal("shufflePowers", action.GetComponent<FenralinButton>().eventName);
			Assert.True(action.GetComponent<tk2dUIItem>().simulateClick());
			Assert.False(action.activeSelf);
			Engine.run(2);
			Assert.Equal("powerupSelectedDone", action.GetComponent<FenralinButton>().eventName);
			Assert.True(powers.All(shown));
			Assert.True(spinAgain.GetComponent<tk2dUIItem>().simulateClick());
			// 1000 from the page's currentBalance minus the spinAgainPrice of 300 given to start
			// leaves 700.
			Assert.Equal(700, CurrencyManager.getCurrentBalance());
			Assert.False(spinAgain.activeSelf);
			Engine.run(2);
			Assert.True(powers.All(shown));
			// A type of the last deal is left out of the new one, and the one never dealt comes in.
			Assert.NotEmpty(dealt.Except(powers.Select(p => p.powerupType)));
			Assert.Contains(powers, p => p.powerupType == PowerupTypes.Multiply);
			// The third press, now powerupSelectedDone, closes the overview; one pull then leaves
			// 2, so the turn starts with three.
			Assert.True(action.GetComponent<tk2dUIItem>().simulateClick());
			Engine.frame();
			Assert.False(Object.FindObjectOfType<Config>().overviewActive || Object.FindObjectOfType<Config>().modalPopupActive);
			Arena.pull(new Vector2(-150, 0));
			Assert.Equal(2, Arena.moonster(1).remainingPulls);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void aBoosterTapPushesTheMovingMoonsterOnwardWhileBoostsLast() {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", null);
			collect(me, PowerupTypes.Booster);
			// Collecting Booster shows 3 on the label; the tap below takes one, leaving 2.
			Assert.Equal("3", GameObject.Find("PowerupCounterLabel").GetComponent<tk2dTextMesh>().text);
			Arena.launch(new Vector2(-150, 0));
			// Two frames let the launch give the moonster speed before that speed is taken as the
			// baseline.
			Engine.frames(2);
			float speed = me.rigidbody.velocity.x;
			// A press and release at (10, 10), a frame each, make the tap; the gain is measured
			// along x, the heading the pull to the left gave.
			Engine.setMouse(new Vector3(10, 10, 0), true);
			Engine.frame();
			Engine.setMouse(new Vector3(10, 10, 0), false);
			Engine.frame();
			Assert.True(me.rigidbody.velocity.x > speed + 200, "boosted along its heading");
			Assert.Equal(2, me.remainingBoosts);
			Assert.Equal("2", GameObject.Find("PowerupCounterLabel").GetComponent<tk2dTextMesh>().text);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void aShieldCatchesARivalsMineSoNoGemsAreLost() {
		using (Play play = new Play()) {
			// Arena.state takes player 0's gems then player 1's, as richRival and the mine theory
			// also use it, so here player 1 starts with the 20 gems asserted at the end.
			Moonster me = myTurn(play, "", Arena.session(1, ",\"finalState\":" + Arena.state(1, 0, 20)), "powerup_Shield", "powerup_Mines");
			collect(me);
			Engine.frame();
			Shield shield = me.shield;
			// The shield's collider is a trigger, so the mine reaches it through OnTriggerEnter
			// sent by hand before the collision itself.
			Assert.True(shield.collider.isTrigger);
			Mine mine = PowerupTests.mine(0, me.transform.position);
			// A speed of 100 along x before the hit; below 70 after it is the slowdown expected.
			me.rigidbody.velocity = new Vector3(100, 0, 0);
			Engine.send(shield, "OnTriggerEnter", mine.collider);
			Arena.collide(mine, me);
			Engine.run(0.5f);
			// A destroyed Unity object converts to false, so this asserts the mine is gone.
			Assert.False(mine);
			Assert.Equal(20, me.quantity);
			Assert.True(me.rigidbody.velocity.x < 70, "slowed down");
			Assert.Empty(play.errors);
		}
	}

	/// <summary>A mine of a player where the given position is.</summary>
	static Mine mine(int owner, Vector3 position) {
		// The mine comes from the Mine prefab in Resources; ownerNumber is set before
		// updateParent, and a frame passes before it is returned.
		Mine mine = ((GameObject)Object.Instantiate(Resources.Load("Mine"), position, Quaternion.identity)).GetComponent<Mine>();
		mine.ownerNumber = owner;
		mine.updateParent();
		Engine.frame();
		return mine;
	}

	[Fact]
	public void aGhostSwitchesBetweenTheGhostLayerAndItsOwnByTheTimer() {
		using (Play play = new Play()) {
			// Ghost on for 1 s, off for 2 s: at 1.1 s it is back on player 1's layer, and 2 s
			// later, at 3.1 s, on the ghost layer again.
			Moonster me = myTurn(play, ",\"GhostTimer\":{\"enableDuration\":1,\"disableDuration\":2}", null, "powerup_Ghost", "powerup_Mines");
			collect(me);
			Assert.Equal(LayerManager.Ghost, me.gameObject.layer);
			Engine.run(1.1f);
			Assert.Equal(LayerManager.Player[1], me.gameObject.layer);
			Engine.run(2);
			Assert.Equal(LayerManager.Ghost, me.gameObject.layer);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void aMagnetPullsTheExtraPullToTheMovingMoonster() {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", null, "powerup_Magnet", "powerup_Mines");
			collect(me);
			Arena.pull(new Vector2(-150, 0));
			ExtraPull extraPull = Object.FindObjectOfType<ExtraPull>();
			me.rigidbody.velocity = new Vector3(10, 0, 0);
			// The magnet's trigger gets the extra pull by hand; a second later the two must be
			// within 5 units.
			Engine.send(me.GetComponentInChildren<Magnet>(), "OnTriggerEnter", extraPull.collider);
			Engine.run(1);
			Assert.True(Vector2.Distance(extraPull.transform.position, me.transform.position) < 5, "pulled to the moonster");
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void minesAreDroppedAlongTheWayAndDepotsOpen() {
		using (Play play = new Play()) {
			// Mines every 10 units of travel, three per payload, and one depot to activate, so the
			// only depot is enabled at once.
			Moonster me = myTurn(play, ",\"MineDeployer\":{\"normalDistanceBetweenDeploys\":10,\"numberOfMinesInPayload\":3},\"CollectiblePowerup\":{\"numberOfMineDepotsToActivate\":1}", null, "powerup_Mines");
			collect(me);
			Assert.True(Object.FindObjectOfType<MineDepot>().isEnabled);
			Arena.pull(new Vector2(-150, 0));
			Mine[] mines = Object.FindObjectsOfType<Mine>();
			Assert.NotEmpty(mines);
			// Every mine dropped belongs to player 1, the moonster that moved.
			Assert.All(mines, mine => Assert.Equal(1, mine.ownerNumber));
			// The replay lays as many as were dropped.
			HistoryStep[] drops = Object.FindObjectOfType<ReplayManager>().currentHistoryItem.GetComponentsInChildren<HistoryStep>().Where(step => step.eventName == "dropMine").ToArray();
			// Summing numberOfMinesInPayload over the dropMine steps must equal the mines in the
			// scene, e.g. two drops of three give six.
			Assert.Equal(mines.Length, drops.Sum(step => step.numberOfMinesInPayload));
			Assert.Empty(play.errors);
		}
	}

	/// <summary>A session where the rival (player 0) has these gems and is at level 5, where the force field is unlocked.</summary>
	static string richRival(int gems) { return Arena.session(1, ",\"finalState\":" + Arena.state(1, gems, 0)).Replace("\"currentLevel\":1", "\"currentLevel\":5"); }

	[Fact]
	public void thePowerSwitchGivesActionModeToStealFromTheCocoonedRival() {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", richRival(10), "powerup_Thief");
			Moonster rival = Arena.moonster(0);
			// At level 5 the rival starts cocooned and the power switch enabled; touching the
			// switch gives action mode and Thief and lifts the cocoon.
			Assert.True(rival.isCocooned);
			PowerSwitch powerSwitch = Object.FindObjectOfType<PowerSwitch>();
			Assert.True(powerSwitch.isEnabled);
			Arena.touch(powerSwitch, me);
			Engine.frame();
			Assert.True(me.inActionMode && me.hasPowerup(PowerupTypes.Thief) && !rival.isCocooned);
			Assert.NotNull(Object.FindObjectOfType<ThiefTimeOverlay>());
			Arena.collide(me, rival);
			// From the rival's 10 gems player 1 steals 5, half of them.
			Assert.Equal(5, me.quantity);
			// Within half a second action mode, Thief and its overlay are all gone.
			Engine.run(0.5f);
			Assert.False(me.inActionMode || me.hasPowerup(PowerupTypes.Thief));
			Assert.Null(Object.FindObjectOfType<ThiefTimeOverlay>());
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void bulletTimeSlowsTheGameWhileAiming() {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", null, "powerup_BulletTime", "powerup_Mines");
			collect(me);
			// The press starts on the moonster's own screen position and drags 150 left; held,
			// timeScale is 0.25, and two frames after release it is 1 again.
			Vector3 at = Camera.main.WorldToScreenPoint(me.transform.position);
			Engine.setMouse(at, true);
			Engine.frame();
			Engine.setMouse(at + new Vector3(-150, 0, 0), true);
			Engine.frames(2);
			Assert.Equal(0.25f, Time.timeScale);
			Engine.setMouse(at + new Vector3(-150, 0, 0), false);
			Engine.frames(2);
			Assert.Equal(1, Time.timeScale);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void multiplyDoublesTheGemsForTheTurn() {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", null, "powerup_Multiply");
			ReplayManager replayManager = Object.FindObjectOfType<ReplayManager>();
			// Gem values are read before collecting; Multiply sets the multiplier to 2 and doubles
			// each gem, so a gem worth 3 becomes 6, and touching the first adds twice its first
			// worth.
			int[] worth = replayManager.allGems.Select(gem => gem.quantity).ToArray();
			collect(me);
			Assert.Equal(2, replayManager.turnLogic.multiplier);
			Assert.Equal(worth.Select(n => 2 * n), replayManager.allGems.Select(gem => gem.quantity));
			Arena.touch(replayManager.allGems[0], me);
			Assert.Equal(2 * worth[0], me.quantity);
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void aSuperJackpotTurnsGemsIntoJackpots() {
		using (Play play = new Play()) {
			// A superJackpotChance of 100 makes every gem a jackpot worth 10, and the history
			// item's JSON must record powerupCollected.
			Moonster me = myTurn(play, ",\"TurnLogic\":{\"superJackpotChance\":100}", null, "powerup_SuperJackpot", "powerup_Mines");
			collect(me);
			ReplayManager replayManager = Object.FindObjectOfType<ReplayManager>();
			Assert.All(replayManager.allGems, gem => Assert.Equal(10, gem.quantity));
			Assert.Contains("\"powerupCollected\"", replayManager.currentHistoryItem.stringify());
			Assert.Empty(play.errors);
		}
	}

	[Fact]
	public void theForceFieldCocoonsTheRivalAgainstTheftAndTheMoonsterAfterItsTurn() {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", richRival(10), "powerup_ForceField");
			Moonster rival = Arena.moonster(0);
			// GetComponentInChildren gives null when none is found, and Unity's bool conversion
			// turns that into false.
			Assert.True(rival.isCocooned && rival.GetComponentInChildren<ForceField>());
			Arena.collide(me, rival);
			// Hitting the cocooned rival takes nothing: player 1 stays at 0 gems.
			Assert.Equal(0, me.quantity);
			// Three pulls, the turn's allowance; a second later player 1's moonster carries its
			// own ForceField.
			Arena.pull(new Vector2(-150, 0));
			Arena.pull(new Vector2(0, -150));
			Arena.pull(new Vector2(150, 0));
			Engine.run(1);
			Assert.NotNull(me.GetComponentInChildren<ForceField>());
			Assert.Empty(play.errors);
		}
	}

	/// <summary>The player's session entered with these items unlocked and this many random collectibles, the page's setup errors put aside.</summary>
	static CollectiblePowerup[] dealt(Play play, int instances, params string[] unlocked) {
		Arena.start(play);
		unlock(unlocked);
		collectibles(instances);
		Arena.enter(play, Arena.session(1));
		play.errors.Clear();
		// The collectibles are read 0.3 s after entry, without pressing the overview's button.
		Engine.run(0.3f);
		return Object.FindObjectsOfType<CollectiblePowerup>();
	}

	/// <summary>
	/// Three places and two unlocked items show 2, one place shows 1, and no unlocked items show 0,
	/// in which case the button offers powerupSelectedDone.
	/// </summary>
	[Theory]
	[InlineData(3, 2, "powerup_Mines", "powerup_Shield")]
	[InlineData(1, 1, "powerup_Mines", "powerup_Shield")]
	[InlineData(3, 0)]
	public void eachTurnDealsTheUnlockedItemsIncrementsButNoMoreThanThereArePlaces(int instances, int shownCount, params string[] unlocked) {
		using (Play play = new Play()) {
			Assert.Equal(shownCount, dealt(play, instances, unlocked).Count(p => p.available));
			// Nothing to shuffle: the overview's button plays at once.
			Assert.Equal(shownCount == 0 ? "powerupSelectedDone" : "shufflePowers", GameObject.Find("ActionButton").GetComponent<FenralinButton>().eventName);
		}
	}

	[Fact]
	public void spinningAgainLeavesOutATypeOfTheLastDealAndDealsOnlyWhatIsLeft() {
		using (Play play = new Play()) {
			// Four places and three unlocked items: all four are available, so some type fills two
			// places. After onSpinAgain exactly one type is gone, and every place that held it is
			// unavailable; if Shield held two, two stay available.
			CollectiblePowerup[] powers = dealt(play, 4, "powerup_Multiply", "powerup_Mines", "powerup_Shield");
			PowerupTypes[] before = powers.Select(p => p.powerupType).ToArray();
			Assert.True(powers.All(p => p.available));
			Object.FindObjectOfType<OverviewLayer>().onSpinAgain();
			PowerupTypes gone = before.Except(powers.Where(p => p.available).Select(p => p.powerupType)).Single();
			Assert.Equal(4 - before.Count(t => t == gone), powers.Count(p => p.available));
			Assert.Empty(play.errors);
		}
	}

	/// <summary>
	/// Own mine (owner 1) with 20 gems costs nothing; a rival's takes 10 of 20; with only 7 it
	/// takes all 7, so 10 is the cap.
	/// </summary>
	[Theory]
	[InlineData(1, 20, 0)]
	[InlineData(0, 20, 10)]
	[InlineData(0, 7, 7)]
	public void onlyARivalsMineHitsTheMovingMoonsterTakingItsDamageAtMost(int owner, int gems, int lost) {
		using (Play play = new Play()) {
			Moonster me = myTurn(play, "", Arena.session(1, ",\"finalState\":" + Arena.state(1, 0, gems)));
			Mine mine = PowerupTests.mine(owner, me.transform.position + new Vector3(50, 0, 0));
			// A rival's mine is armed, blinking; the player's own is not.
			Assert.Equal(owner == 0, mine.transform.Find("Lights").renderer.enabled);
			Arena.collide(mine, me);
			Engine.run(0.5f);
			Assert.Equal(gems - lost, me.quantity);
			// A hit that costs gems destroys the mine and spawns objects tagged SpawnedGem; a
			// harmless one does neither.
			Assert.Equal(lost > 0, !mine);
			Assert.Equal(lost > 0, GameObject.FindGameObjectsWithTag("SpawnedGem").Length > 0);
			Assert.Empty(play.errors);
		}
	}

	/// <summary>A teleport on the playground.</summary>
	static void teleport(string name, Vector3 position, bool entryOnly) {
		GameObject go = Arena.obj(name, GameObject.Find("Playground").transform, typeof(SphereCollider), typeof(tk2dSprite), typeof(tk2dSpriteAnimator), typeof(Teleport));
		go.transform.localPosition = position;
		go.GetComponent<Teleport>().isEntryOnly = entryOnly;
	}

	[Fact]
	public void anEntryOnlyTeleportSendsTheMoonsterToEitherExitWhichReopensOnlyOnceItHasLeft() {
		using (Play play = new Play()) {
			Arena.start(play);
			Engine.levelLoading += level => {
				if (!level.StartsWith("Level")) return;
				teleport("Entry", new Vector3(0, -400, 0), true);
				teleport("ExitLeft", new Vector3(-300, 400, 0), false);
				teleport("ExitRight", new Vector3(300, 400, 0), false);
			};
			Arena.enter(play, Arena.session(1));
			play.errors.Clear();
			Arena.play();
			Moonster me = Arena.moonster(1);
			Teleport entry = GameObject.Find("Entry").GetComponent<Teleport>();
			// landed finds the teleport within 1 unit of the moonster; First throws if it stands
			// on none.
			Func<Teleport> landed = () => Object.FindObjectsOfType<Teleport>().First(t => Vector2.Distance(t.transform.position, me.transform.position) < 1);
			string[] reached = new string[30];
			for (int i = 0; i < reached.Length; i++) {
				Arena.touch(entry, me);
				// OnTriggerExit after each trip lets the entry take the moonster again; thirty
				// trips must reach both exits.
				Engine.send(entry, "OnTriggerExit", me.collider);
				reached[i] = landed().name;
				Engine.frames(2);
			}
			Assert.Equal(new[] { "ExitLeft", "ExitRight" }, reached.Distinct().OrderBy(n => n));
			// The moonster lands on the exit, closed behind it, which opens when it leaves.
			Arena.touch(entry, me);
			Engine.send(entry, "OnTriggerExit", me.collider);
			Teleport exit = landed();
			Arena.touch(exit, me);
			Engine.run(0.5f);
			// Still overlapping after half a second, the exit stays closed; after OnTriggerExit
			// and two frames it opens with its overlap count back at 0.
			Assert.False(exit.isEnabled());
			Engine.send(exit, "OnTriggerExit", me.collider);
			Engine.frames(2);
			Assert.True(exit.isEnabled());
			Assert.Equal(0, exit.overlappingMoonsterCounter);
			Assert.Empty(play.errors);
		}
	}

	/// <summary>A slot button in a state, with its graphic, label, value and icon.</summary>
	static PowerupSlotButton slotButton(string name, SlotsButtonStates state) {
		// The button has no parent; ButtonGraphic and its Label, Value and Icon exist before
		// PowerupSlotButton is added, and valueText and buttonText are read from it below.
		GameObject button = Arena.obj(name, null, typeof(tk2dUIItem));
		GameObject graphic = Arena.obj("ButtonGraphic", button.transform, typeof(tk2dSprite));
		Arena.obj("Label", graphic.transform, typeof(tk2dTextMesh));
		Arena.obj("Value", graphic.transform, typeof(tk2dTextMesh));
		Arena.obj("Icon", graphic.transform, typeof(tk2dSprite));
		PowerupSlotButton slot = button.AddComponent<PowerupSlotButton>();
		slot.state = state;
		return slot;
	}

	[Fact]
	public void thePowerupSlotSpinIsPaidWithItsPriceAndASkipStopsTheSpinsThenPlayLoadsTheLevel() {
		using (Play play = new Play()) {
			Arena.start(play);
			// The slot machine's reel with one prize, in a scene without a Spinner.
			Camera.main.gameObject.AddComponent<tk2dCamera>();
			SlotMachine machine = Arena.obj("SlotMachine", null, typeof(tk2dSprite), typeof(SlotMachine)).GetComponent<SlotMachine>();
			machine.speed = 30;
			Arena.obj("RollerForeground", null, typeof(tk2dSprite));
			Arena.obj("ClippedCamera", null, typeof(tk2dCamera));
			foreach (string name in new[] { "UndefinedBottom", "UndefinedTop" }) Arena.obj(name, null);
			// The prize sits 300 up inside RollingContent, the target machine.spin("Prize") names.
			Arena.obj("Prize", Arena.obj("RollingContent", null).transform).transform.localPosition = new Vector3(0, 300, 0);
			((GameObject)Object.Instantiate(Resources.Load("GameHistory"))).GetComponent<ReplayManager>().levelNumber = 201;
			// A powerupSpinPrice of 200 on a balance of 1000: the button shows 200, and paying
			// leaves 800.
			Object.FindObjectOfType<Config>().economySettings["powerupSpinPrice"] = new JSONData(200);
			play.page("{\"what\":\"currentBalance\",\"data\":1000}");
			PowerupSlotButton spin = slotButton("SpinButton", SlotsButtonStates.SpinPrimary), again = slotButton("SpinAgain", SlotsButtonStates.SpinSecondary), skip = slotButton("SkipButton", SlotsButtonStates.Skip);
			Engine.frame();
			Assert.Equal("200", spin.valueText.text);
			// Before spinning only the primary spin and skip are enabled.
			Assert.True(spin.isEnabled && !again.isEnabled && skip.isEnabled);
			bool spun = false;
			// A spin handler with a fresh owner object records that the click raised the event.
			EventManager.subscribe("spin", (Action)(() => spun = true), new object());
			spin.GetComponent<tk2dUIItem>().simulateClick();
			Assert.True(spun);
			Assert.Equal(800, CurrencyManager.getCurrentBalance());
			// After paying, the spin button turns into PLAY and skip turns off until the reel
			// stops.
			Assert.Equal(SlotsButtonStates.Play, spin.state);
			Assert.Equal("PLAY", spin.buttonText.text);
			Assert.False(skip.isEnabled);
			// The reel stops on the prize, and PLAY loads the arena.
			machine.spin("Prize");
			Engine.run(2);
			Assert.True(spin.isEnabled);
			spin.GetComponent<tk2dUIItem>().simulateClick();
			// PLAY stores Level201, from the ReplayManager's levelNumber 201, under loading_level
			// in PlayerPrefs.
			Assert.Equal("Level201", PlayerPrefs.GetString("loading_level"));
			Assert.Empty(play.errors);
		}
	}
}
