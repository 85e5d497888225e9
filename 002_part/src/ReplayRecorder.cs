/*
 * Records the moonster's actions as history steps in the replay manager's current history item and
 * tracks how far it moves. FixedUpdate adds each physics step's movement to the item's running
 * distance and fires a distanceTraveledTick event for the current player each time a threshold is
 * passed. Each createStep overload gets a step from createStepObject and then fills in the fields
 * its event kind needs. Angles, velocities and forces are stored relative to the Playground
 * rotation so that ReplayPlayer can rotate them back. Most overloads record only when
 * config.enableReplay is set, and none records a step while there is no current history item.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class ReplayRecorder : MonoBehaviour
{
	public ReplayManager replayManager;
	private Moonster moonster;
	/// <summary>
	/// This is the local position at the last FixedUpdate, and each step's movement is measured
	/// from it.
	/// </summary>
	private Vector3 previousPosition;
	/// <summary>
	/// Counts distance since the last tick event, and the threshold is subtracted each time a tick
	/// fires.
	/// </summary>
	private float distanceTraveled;
	private Config config;
	private Transform playground;
	
	public virtual void Start()
	{
		replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		moonster = (Moonster)GetComponent(typeof(Moonster));
		previousPosition = transform.localPosition;
		config = (Config)FindObjectOfType(typeof(Config));
	}
	
	/// <summary>
	/// Calling this after the moonster is moved directly keeps that jump from being counted as
	/// distance on the next FixedUpdate.
	/// </summary>
	public virtual void resetPreviousPosition()
	{
		previousPosition = transform.localPosition;
	}
	
	public virtual void Update()
	{
	}
	
	public virtual void FixedUpdate()
	{
		var position = transform.localPosition;
		// Distance is counted only while a history item exists, but previousPosition is updated
		// every step, so no gap builds up.
		if (replayManager.currentHistoryItem)
		{
			replayManager.currentHistoryItem.distanceTraveled = replayManager.currentHistoryItem.distanceTraveled + Vector3.Distance(position, previousPosition);
			distanceTraveled = distanceTraveled + Vector3.Distance(position, previousPosition);
			// With a threshold of 5, an accumulated 5.2 fires one tick and leaves 0.2. A single
			// move of 12 still fires only one tick in this FixedUpdate and leaves 7 for the next
			// one.
			if (moonster.isCurrentPlayer && (distanceTraveled > config.distanceTraveledTickThreshold))
			{
				distanceTraveled = distanceTraveled - config.distanceTraveledTickThreshold;
				EventManager.trigger("distanceTraveledTick");
			}
		}
		previousPosition = position;
	}
	
	public virtual void OnCollisionEnter(Collision collision)
	{
		// Collisions are recorded only while no replay is playing, and not when the collider is
		// named ExtraPull, Gem or Home.
		if (replayManager && !replayManager.isPlaying && collision.collider.name != "ExtraPull" && collision.collider.name != "Gem" && collision.collider.name != "Home")
			StartCoroutine(createStep(ReplayEventTypes.collision, collision.rigidbody, (int)transform.eulerAngles.z, transform.localPosition));
	}
	
	/// <summary>
	/// Stores the angle and position at once, then waits at least one frame and until the body is
	/// moving before storing its velocity.
	/// </summary>
	public virtual IEnumerator createStep(ReplayEventTypes eventType, Rigidbody rigidBody, int angle, Vector3 originalPosition)
	{
		// A dragTail step asks the manager for a redo state first, even when replay is off.
		if (eventType == ReplayEventTypes.dragTail)
			replayManager.createRedoState();
		if (config.enableReplay)
		{
			if (playground == null)
				playground = (GameObject.Find("Playground")).transform;
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				yield break;
			// The world angle is stored relative to the playground: 120 with the playground at 90
			// stores 30, truncated to an int.
			historyStep.angle = (int)(angle - playground.localEulerAngles.z);
			historyStep.originalPosition = originalPosition;
			yield return null;
			if (rigidbody.velocity == Vector3.zero)
				Debug.Log("Warning! the velocity of step with name" + historyStep.gameObject.name + " is ZERO, yeildling till velocity is not 0");
			// Yields every frame until the velocity is nonzero, and the velocity field stays unset
			// until then.
			while (rigidbody.velocity == Vector3.zero)
				yield return null;
			// The inverse playground rotation gives a velocity that ReplayPlayer can rotate back
			// with the playground's rotation at replay time.
			historyStep.velocity = Quaternion.Inverse(playground.localRotation) * rigidbody.velocity;
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, Teleport teleportOrigin, Teleport teleportDestination)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			// ReplayPlayer uses these jsonIds as indexes into the manager's allTeleports.
			historyStep.teleportIdOrigin = teleportOrigin.jsonId;
			historyStep.teleportIdDestination = teleportDestination.jsonId;
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, Moonster stealer, Moonster victim, int quantity)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			// Player numbers are stored rather than references, so replay looks the moonsters up
			// through the manager.
			historyStep.stealerId = stealer.playerNumber;
			historyStep.victimId = victim.playerNumber;
			historyStep.quantity = quantity;
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, State appliedState)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			historyStep.appliedState = appliedState;
			// The applied state is moved under the step's transform, so it sits in the step's
			// hierarchy.
			historyStep.appliedState.transform.parent = historyStep.transform;
			// The step has already copied the item's distance before this addition. For example, a
			// distanceToAdd of 0.5 adds 50 here.
			replayManager.currentHistoryItem.distanceTraveled = replayManager.currentHistoryItem.distanceTraveled + (replayManager.distanceToAdd * 100);
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, bool stashing)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			historyStep.stashing = stashing;
			// The same extra distance rule as for applied states, scaled by 60 instead of 100.
			replayManager.currentHistoryItem.distanceTraveled = replayManager.currentHistoryItem.distanceTraveled + (replayManager.distanceToAdd * 60);
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType)
	{
		// Unlike the other overloads, this one does not check config.enableReplay.
		createStepObject(eventType);
	}
	
	public virtual void createStep(ReplayEventTypes eventType, int numberOfMinesInPayload)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			historyStep.numberOfMinesInPayload = numberOfMinesInPayload;
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, Vector3 force)
	{
		if (playground == null)
			playground = (GameObject.Find("Playground")).transform;
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			// The force is stored relative to the playground, and onReplayBoost rotates it back
			// before boosting.
			historyStep.force = Quaternion.Inverse(playground.localRotation) * force;
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, PowerupTypes powerupType, int[] selectedGems)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			historyStep.selectedGems = selectedGems;
		}
	}
	
	public virtual void createStep(ReplayEventTypes eventType, PowerupTypes powerupType)
	{
		if (config.enableReplay)
		{
			var historyStep = createStepObject(eventType);
			if (!historyStep)
				return;
			historyStep.powerupType = powerupType;
		}
	}
	
	/// <summary>
	/// Returns null when there is no manager or current item; the overloads then record nothing.
	/// </summary>
	public virtual HistoryStep createStepObject(ReplayEventTypes eventType)
	{
		if (!replayManager || !replayManager.currentHistoryItem)
		{
			Debug.LogWarning("createStepObject called before currentHistoryItem was initialized, ignoring");
			return null;
		}
		var stepObject = replayManager.currentHistoryItem.createStepObject();
		stepObject.eventName = eventType.ToString();
		stepObject.playerNumber = moonster.playerNumber;
		// The step keeps the running distance as it was at the moment the step is created.
		stepObject.distanceTraveled = replayManager.currentHistoryItem.distanceTraveled;
		// The name is updated after eventName and playerNumber are set, so it can use them.
		stepObject.updateObjectName();
		return stepObject;
	}
}
