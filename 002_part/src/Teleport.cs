/*
 * Moves a moonster that enters an open teleport to another teleport and records the jump for
 * replay. The exit is picked at random, or taken from the caller when one is given. Physics
 * triggers count the moonsters and mines inside. A jump closes both ends, and each end reopens
 * only after its close animation finishes and that count drops to zero. Overlay events darken the
 * sprite and move it one unit forward in z until the powerup selection is done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Teleport : MonoBehaviour 
{
	private tk2dSprite sprite;
	private Teleport destination;
	private ReplayManager replayManager;
	private tk2dSpriteAnimator anim;
	private string openAnimation = "teleport_opening";
	private string closeAnimation = "teleport_closing";
	private Color originalColor;
		
		/// <summary>
		/// Moonsters and mines currently inside the trigger; waitForEmpty keeps the teleport closed
		/// while this is above zero.
		/// </summary>
		public int overlappingMoonsterCounter;
		public AudioClip teleportSound;
		public int jsonId;
		public bool isActive;
		public bool isEntryOnly;
		private bool _isEnabled = true;

	public virtual void Awake ()
	{
		EventManager.subscribe("showOverlay", new System.Action(this.onShowOverlay), this);
		EventManager.subscribe("powerupSelectedDone", new System.Action(this.onHideOverlay), this);
	}

	public virtual void Start ()
	{
		sprite = (tk2dSprite)GetComponent(typeof(tk2dSprite));
		anim = (tk2dSpriteAnimator)GetComponent(typeof(tk2dSpriteAnimator));
		// Routes every finished clip to onAnimationComplete, which drives the close-then-reopen
		// cycle.
		anim.AnimationCompleted = this.onAnimationComplete;
		replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));
	}

	public virtual void OnLevelWasLoaded ()
	{
		replayManager = ReplayManager.instance;
	}

	public virtual void Update ()
	{
	}

	public virtual void updateIsActive ()
	{
		if (this.isActive)
			sprite.SetSprite("teleport");
		else
			sprite.SetSprite("teleport_closed");
	}

	public virtual void updateEnabled (bool value)
	{
		// Disabling only clears the flag, and playClosingAnimation starts the close clip; enabling
		// also makes the open clip the default and plays it.
		_isEnabled = value;
		if (_isEnabled)
		{
			anim.DefaultClipId = anim.GetClipIdByName(openAnimation);
			anim.Play(openAnimation);
		}
	}

	public virtual bool isEnabled ()
	{
		return this._isEnabled;
	}

	public virtual void OnTriggerEnter (Collider other)
	{
		Moonster moonster = (Moonster) other.GetComponent(typeof(Moonster));
		Mine mine = (Mine) other.GetComponent(typeof(Mine));
		if (!moonster && !mine) return;
		// Counted before the enabled checks, so objects that arrive while it is closed still hold
		// it shut until they leave.
		overlappingMoonsterCounter++;
		if (!_isEnabled || (replayManager.isPlaying && replayManager.currentHistoryItem.isPlaying) || !isActive) return;
		// A non-moonster here is a mine: a Guide on it is stopped, otherwise this teleport closes
		// without moving anything.
		if (moonster) StartCoroutine(onTeleportEnter(moonster, null));
		else if((Guide) other.GetComponent(typeof(Guide))) ((Guide) other.GetComponent(typeof(Guide))).stop();
		else playClosingAnimation(null);
	}

	public virtual IEnumerator onTeleportEnter (Moonster moonster, Teleport destination)
	{
		// destination is the parameter; this.destination is the field that keeps the chosen exit.
		if (!destination)
		{
			Teleport[] allTeleports = getPossibleDestination();
			// Range on ints excludes its maximum, so with N destinations this picks 0..N-2, which
			// is the count left after skipping this teleport. With 3 destinations it draws 0 or 1
			// and walks past self. An entry-only teleport is absent from the list, so it draws
			// from all N.
			int randomIndex = UnityEngine.Random.Range(0, allTeleports.Length - (isEntryOnly ? 0 : 1));
			foreach (Teleport teleport in allTeleports)
			{
				if (teleport == this) continue;
				if (randomIndex == 0)
				{
					this.destination = teleport;
					break;
				}
				randomIndex --;
			}
		}
		else
			this.destination = destination;
		playClosingAnimation(moonster);
		moonster.reposition(this.destination.transform.position);
		moonster.trail.renderer.enabled = false;
		// Closing the exit disables it, so its trigger cannot send the arriving moonster back
		// until it leaves and the close animation ends.
		this.destination.playClosingAnimation(moonster);
		
		AudioSource.PlayClipAtPoint(teleportSound, Camera.mainCamera.transform.position);
		// This tests the parameter, so only exits chosen here are recorded; a call given a
		// destination records nothing.
		if( !destination )
		{
			ReplayRecorder replayRecorder = (ReplayRecorder)moonster.GetComponent(typeof(ReplayRecorder));
			replayRecorder.createStep(ReplayEventTypes.teleport, this, this.destination);
		}
		// The trail stays hidden across the jump and is shown again after trailDelay seconds.
		yield return new WaitForSeconds(moonster.trailDelay);
		moonster.trail.renderer.enabled = true;
	}

	public virtual void OnTriggerExit (Collider other)
	{
		Moonster otherMonster = (Moonster) other.GetComponent(typeof(Moonster));
		Mine mine = (Mine) other.GetComponent(typeof(Mine));
		if (otherMonster || mine)
			overlappingMoonsterCounter --;
	}

	public virtual void onAnimationComplete (tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		if (clip.name.Contains(closeAnimation))
		{
			StartCoroutine(waitForEmpty());
		}
		
		// Any finished clip clears the moonster tint set by playClosingAnimation.
		this.sprite.color = Color.white;
	}

	public virtual IEnumerator waitForEmpty ()
	{
		// Polled once per frame.
		while (overlappingMoonsterCounter > 0)
		{
			yield return null;
		}
		updateEnabled(true);
	}

	public virtual void playClosingAnimation (Moonster moonster)
	{
		if (moonster)
		{
			sprite.color = moonster.appearance.primaryBodyColor;
		}
		updateEnabled(false);
		anim.DefaultClipId = anim.GetClipIdByName(closeAnimation);
		anim.Play(closeAnimation);
	}

	public virtual void onShowOverlay ()
	{
		// Must be paired with onHideOverlay: a second show before a hide would store black as
		// originalColor and shift z twice.
		originalColor = sprite.color;
		sprite.color = Color.black;
		var color = sprite.color;
		color.a = 0.6f;
		sprite.color = color;
		var v = transform.localPosition;
			
		v.z -= 1;
		transform.localPosition = v;
	}

	public virtual void onHideOverlay ()
	{
		sprite.color = originalColor;
		var v = transform.localPosition;
		v.z += 1;
		transform.localPosition = v;
	}

	public virtual Teleport[] getPossibleDestination ()
	{
		UnityScript.Lang.Array destinations = new UnityScript.Lang.Array();
		foreach (Teleport teleport in replayManager.allTeleports)
		{
			// Entry-only teleports can be entered but are never chosen as exits.
			if (teleport.isEntryOnly) continue;
			destinations.Add(teleport);
		}
		return destinations.ToBuiltin(typeof(Teleport)) as Teleport[];
	}

	public virtual void Main ()
	{
	}
}
