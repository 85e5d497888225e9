/*
 * Gives the current player's moonster a fixed speed as it enters this trigger, but only once it
 * holds at least the configured win threshold.
 */
using System;
using UnityEngine;

[Serializable]
public partial class FinishLineFloor : MonoBehaviour
{	
 public float boostIntensity;
 Config config;
	public virtual void Start () {
	 config = FindObjectOfType(typeof(Config)) as Config;
	}

	public virtual void Update () {
	 
	}

 public virtual void OnTriggerEnter (Collider other) {
   Moonster moonster = (Moonster)other.GetComponent(typeof(Moonster));
   if (moonster && moonster.isCurrentPlayer && moonster.quantity >= config.winThreshold) {
    // Normalizing keeps the direction, so a boostIntensity of 3 yields speed 3 whatever the entry
    // speed.
    moonster.rigidbody.velocity = moonster.rigidbody.velocity.normalized * boostIntensity;
   }
  }

}
