/*
 * Moves a gem or extra-pull pickup toward the Moonster that magnetized it. Awake caches the
 * components and subscribes to player and redo events. FixedUpdate loads config when needed and
 * steps the pickup toward its target.
 */
using System;
using UnityEngine;
using Boo.Lang;

[Serializable]
public class Metal : MonoBehaviour {
	public float speed = 4;
	public Moonster magnetizedTarget;
	
	private Config config;

	private Moonster currentMoonster;
	private Gem gem;
	private ExtraPull extraPull;
	
	// Use this for initialization
	public virtual void Awake () {
		gem = (Gem)GetComponent("Gem");
		extraPull = (ExtraPull)GetComponent("ExtraPull");

		EventManager.subscribe("currentPlayerSet", new Callback(() => {
			// The current player is cached here, and isActive reads it for extra pulls.
			currentMoonster = (Moonster)GameObject.FindGameObjectWithTag("CurrentPlayer").GetComponent(typeof(Moonster));
		}), this);
		
		EventManager.subscribe("redo", new Callback(() => {
			if(GetComponent("TrackingHud")) {
				((TrackingHud)GetComponent("TrackingHud")).enabled = true;
			}
		}), this);
	}

	public virtual void OnLevelWasLoaded () {
		config = ReplayManager.instance.config;
		if(config) config.applyOverrides(this);
	}
	
	public virtual void FixedUpdate () {
		// Config is loaded the first time it is needed, in case the level-load callback has not
		// yet run for this object.
		if(!config) OnLevelWasLoaded();
		if(magnetizedTarget != null) {
			if(!isActive) { magnetizedTarget = null; increment = 0; }
			else {
				// increment grows until the pull finishes at 1 and starts over once the target is
				// dropped; e.g. speed 4 adds 0.04 a step, which takes 25 steps.
				if(increment <= 1) {
					increment += speed/100f;
					// Each step closes the given fraction of the remaining gap, so the pickup
					// slows as it nears the target; once increment reaches 1, it lands on the
					// target.
					transform.position = Vector3.Lerp(transform.position,magnetizedTarget.transform.position,increment);
				}
			}
		}
	}
	
	float increment;
	
	public virtual bool isActive {
		get {
			// A Gem takes precedence, and its availability alone decides the result.
			if(gem) return gem.available;
			if(extraPull) {
				// An extra pull is magnetic only if the current player has the Magnet powerup and
				// still has fewer remainingPulls than pullsPerTurn.
				return extraPull.available && currentMoonster.hasPowerup(PowerupTypes.Magnet) && currentMoonster.remainingPulls < config.pullsPerTurn;
			}
			else return false;
		}
	}
	
	public virtual void Main () {}
	
	/// <summary>
	/// Wraps an Action as an ICallable so EventManager can call it; any arguments are ignored and
	/// it returns null.
	/// </summary>
	private class Callback : ICallable {
		private readonly Action action;
		
		public Callback(Action action) {
			this.action = action;
		}
		
		public object Call(object[] args) {
			action();
			return null;
		}
	}
}
