/*
 * Applies recorded replay events to the moonster on the same object, with each onReplay handler
 * redoing one kind of step. Angles, velocities and forces arrive relative to the Playground
 * object. They are turned back into world terms with its current rotation, which reverses what
 * ReplayRecorder does when storing them. Start must run before any handler because it fills the
 * moonster, manager and redo screen references. The Playground transform is looked up on first use
 * and then kept.
 */
using UnityEngine;
using System;

[Serializable]
public class ReplayPlayer : MonoBehaviour
{
	private Moonster moonster;
	private ReplayManager replayManager;
	private RedoScreen redoScreen;
	private EndTurnLogic endTurnLogic;
	private Transform playground;
	
	public virtual void Start()
	{
		moonster = (Moonster)GetComponent(typeof(Moonster));
		replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		redoScreen = (RedoScreen)FindObjectOfType(typeof(RedoScreen));
		endTurnLogic = (EndTurnLogic)FindObjectOfType(typeof(EndTurnLogic));
	}
	
	public virtual void Update()
	{
	}
	
	public virtual void onReplayPull(int angle, Vector3 velocity, Vector3 position)
	{
		// The Playground transform is found once and cached for later events.
		if (playground == null)
			playground = (GameObject.Find("Playground")).transform;
		// Velocity is zeroed before the position jumps, so the body does not keep its old motion
		// at the new spot.
		rigidbody.velocity = new Vector3(0, 0, 0);
		transform.localPosition = position;
		var euler = transform.eulerAngles;
		// The recorded angle is relative to the playground: a stored 30 with the playground at 90
		// gives a world z of 120.
		euler.z = angle + playground.localEulerAngles.z;
		transform.eulerAngles = euler;
		// The stored velocity is relative to the playground and is rotated back into world space.
		rigidbody.velocity = playground.localRotation * velocity;
		moonster.moving = true;
		((DragToMove)moonster.GetComponent(typeof(DragToMove))).framesNotMoving = 0;
		EventManager.trigger("removePull");
		// Each replayed pull spends one of the moonster's remaining pulls.
		moonster.remainingPulls = moonster.remainingPulls - 1;
	}
	
	public virtual void onReplayCollision(int angle, Vector3 velocity, Vector3 position)
	{
		if (playground == null)
			playground = (GameObject.Find("Playground")).transform;
		rigidbody.velocity = new Vector3(0, 0, 0);
		transform.localPosition = position;
		rigidbody.velocity = playground.localRotation * velocity;
	}
	
	public virtual void onReplayTeleport(int teleportIdOrigin, int teleportIdDestination)
	{
		// Teleport ids index the manager's allTeleports, and the recorder stores each teleport's
		// jsonId here.
		var teleportOrigin = replayManager.allTeleports[teleportIdOrigin];
		var teleportDestination = replayManager.allTeleports[teleportIdDestination];
		
		StartCoroutine(teleportOrigin.onTeleportEnter(moonster, teleportDestination));
	}
	
	public virtual void onReplayTheft(int stealerId, int victimId, int quantity)
	{
		// The ids are player numbers, which the manager resolves to moonsters.
		var stealer = replayManager.getMoonsterByPlayerNumber(stealerId);
		var victim = replayManager.getMoonsterByPlayerNumber(victimId);
		
		stealer.onTheft(victim, quantity);
	}
	
	public virtual void onReplayDropMine(object numberOfMinesInPayload)
	{
		// Does nothing if this object has no MineDeployer; the payload is unboxed as an int.
		var mineDeployer = (MineDeployer)GetComponent(typeof(MineDeployer));
		if (mineDeployer)
			mineDeployer.dropMine((int)numberOfMinesInPayload);
	}
	
	public virtual void onReplayBoost(Vector3 force)
	{
		if (playground == null)
			playground = (GameObject.Find("Playground")).transform;
		var booster = (Booster)GetComponent(typeof(Booster));
		
		if (booster)
		{
			force = playground.localRotation * force;
			booster.boost(force);
		}
	}
	
	public virtual void onReplayPowerupCollected(int[] selectedGems)
	{
		Gem gem = null;
		for (int i = 0; i < selectedGems.Length; i++)
		{
			// Each entry is an index into allGems, and the chosen gem is marked as a super jackpot
			// and passed 10 through updateQuantity.
			gem = replayManager.allGems[selectedGems[i]];
			gem.isSuperJackpot = true;
			gem.updateQuantity(10);
		}
	}
	
	public virtual void onReplayPowerupExpired(PowerupTypes powerupType)
	{
		moonster.onCollectiblePowerupExpired(powerupType);
	}
	
	public virtual void onReplayRedo(State appliedState)
	{
		redoScreen.show();
		// The moonster's velocity is cleared after the saved state is applied, so it does not keep
		// moving.
		appliedState.apply(true);
		moonster.rigidbody.velocity = Vector3.zero;
	}
	
	public virtual void onReplayTurnOver(bool stashing)
	{
		EventManager.trigger("playFeedbackSound", new UnityScript.Lang.Array(new object[]{stashing}));
	}
	
}
