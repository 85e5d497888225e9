/*
 * Animates a force field with tk2d clips and HOTween. Awake caches the sprites, hides the
 * background, and makes every finished clip fall back to the forceField clip. onHit plays a sound
 * and the hit clip. onEndTurn grows the rays and background from zero to half size over half a
 * second and plays the create sound after 0.3 seconds. It then shows the main sprite and plays the
 * creation clip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[Serializable]
public partial class ForceField : MonoBehaviour
{
	public tk2dSpriteAnimator animator;
  public AudioClip hitSound;
  public AudioClip createSound;
  tk2dBaseSprite sprite;
  tk2dBaseSprite rays;
  tk2dBaseSprite background;

 public virtual void Awake () {
  rays = transform.Find("ForceFieldRays").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
  sprite = GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;  
  animator = GetComponent(typeof(tk2dSpriteAnimator)) as tk2dSpriteAnimator;  
  animator.AnimationCompleted = (completedAnimator, completedClip) => onAnimationComplete();
  background = transform.Find("ForceFieldBackground").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
  background.gameObject.SetActive(false);
 }

 public virtual void Update () {
	}

 public virtual void onHit() {
  AudioSource.PlayClipAtPoint (hitSound, Camera.mainCamera.transform.position);
  animator.Play("forceFieldHit");
 }

 public virtual void onEndTurn() {
  Vector3 maxvisibleSize = new Vector3(0.5f, 0.5f, 1.0f);
  background.gameObject.SetActive(true);
  sprite.renderer.enabled = false;
  background.visibleSize = new Vector3(0,0,1);
  rays.visibleSize = new Vector3(0,0,1);
  StartCoroutine(playForceFieldSound());
  HOTween.To(rays, 0.5f, new TweenParms().Prop("visibleSize", maxvisibleSize).Ease(EaseType.EaseOutCubic));
  // The main sprite stays hidden until the background tween completes, so the creation clip starts
  // only after the field has grown.
  HOTween.To(background, 0.5f, new TweenParms().Prop("visibleSize", maxvisibleSize).Ease(EaseType.EaseOutCubic).OnComplete(delegate{
   sprite.renderer.enabled = true;
   animator.Play("forceFieldCreation");
  }));
 }

  
  public virtual IEnumerator playForceFieldSound() {
   yield return new WaitForSeconds(0.3f);
   AudioSource.PlayClipAtPoint (createSound, Camera.mainCamera.transform.position); 
  }

 public virtual void onAnimationComplete() {
   animator.Play("forceField");
 }
}
