/*
 * Pulls metal objects toward a moving Moonster that holds the magnet. The trigger sphere's radius
 * comes from config. When an active Metal enters it, this marks the Moonster as that Metal's
 * magnetizedTarget, and Metal then does the moving.
 */
using System;
using UnityEngine;

[Serializable]
public class Magnet : MonoBehaviour {
	public Moonster moonster;
	
	private SphereCollider _collider;
	private Config config;
	
	// Use this for initialization
	public virtual void Start () {
		if(transform.localPosition != Vector3.zero) transform.localPosition = Vector3.zero;
		config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
		// Unity calls OnEnable before Start, so _collider is already set here.
		_collider.radius = config.powerup_magnet_distance;
	}
	
	public virtual void OnTriggerEnter(Collider other) {
		Metal metalTarget = (Metal)other.gameObject.GetComponent(typeof(Metal));
		if(metalTarget && metalTarget.isActive && moonster.isCurrentPlayer) {
			// A Moonster standing still does not pull, even when the metal is in range.
			if(moonster.rigidbody.velocity.magnitude > 0) {
				metalTarget.magnetizedTarget = moonster;
				// The Metal's TrackingHud is turned off while it is pulled, and Metal turns it
				// back on when a redo event arrives.
				if(metalTarget.GetComponent(typeof(TrackingHud))) {
					((TrackingHud)metalTarget.GetComponent("TrackingHud")).enabled = false;
				}
			}
		}
	}

	public virtual void OnEnable () {
		_collider = (SphereCollider)GetComponent(typeof(SphereCollider));
		// The Moonster is taken from the parent, so this object must be a child of one.
		moonster = (Moonster)transform.parent.GetComponent(typeof(Moonster));
		_collider.enabled = true;
	}

	public virtual void OnDisable () {
		_collider = (SphereCollider)GetComponent(typeof(SphereCollider));
		_collider.enabled = false;
	}
	
	public virtual void Main () {}
}
