/*
 * Hides the sprite, waits a random 0–1 seconds, then shows it and starts its animation, so sparks
 * sharing a scene start out of step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class Spark : MonoBehaviour {
	private tk2dSpriteAnimator animator;
	
	public virtual IEnumerator Start(){
		float randomTime = Random.Range(0.0f, 1.0f);
		gameObject.renderer.enabled = false;
		animator = GetComponent(typeof(tk2dSpriteAnimator)) as tk2dSpriteAnimator;
		yield return new WaitForSeconds(randomTime);
		gameObject.renderer.enabled = true;
		animator.Play();
	}
	
	public virtual void Update(){
	}
}
