/*
 * Collectible gems that the current player's moonster picks up by touching them. A gem's quantity
 * selects its gem_N sprite, collider radius and collecting clip. Turn-start and respawn events
 * reactivate gems on the Metallic layer, rolling for a jackpot outside the tutorial. Collecting
 * plays sounds and adds to the moonster. A spawned gem is then destroyed, while a placed gem
 * counts toward a full respawn. When the collecting clip ends, the gem is disabled and, outside
 * the tutorial, reactivated after respawnRate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[Serializable]
public partial class Gem : MonoBehaviour
{
 [NonSerialized]
 public static int spawnedGemIdx = 0;
 
 public AudioClip[] gemSounds;
 public AudioClip[] jackpotSounds;
 public bool available = false;
 public int quantity;
 public bool wasSpawned = false;
 public float secondsToRestartSoundSeqeunce;
 tk2dSprite sprite;
 public bool isSuperJackpot = false;
 tk2dSpriteAnimator anim;
 public int spawnDistanceMin;
 public int spawnDistanceMax;
 string overAnimation = "gem_collecting_";
 public float magnetizationDelay = 0;
 /// <summary>
 /// Shared count of placed gems picked up since the last turn start or full respawn.
 /// </summary>
 [NonSerialized]
 public static int gemsCollectedSinceLastRespawn = 0;

 ReplayManager replayManager;
 public Config config;
 Color originalColor;
 Vector3 originalPosition;
 TurnLogic turnLogic;
 Vector3 originalScale;

 public static Gem spawnGem() {
   return spawnGem(1);
 }

 public static Gem spawnGem(int quantity) {
   Gem gem = (Instantiate(Resources.Load("Gem") as GameObject) as GameObject).GetComponent(typeof(Gem)) as Gem;
   gem.transform.parent = GameObject.Find("Gems").transform;
   gem.tag = "SpawnedGem";
   spawnedGemIdx++;
   gem.name = "spawnedGem" + spawnedGemIdx;
   gem.wasSpawned = true;
   gem.sprite = gem.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
   // Start has not run yet, so config and turnLogic are loaded and overrides applied here before
   // the quantity is set.
   gem.OnLevelWasLoaded();
   gem.updateQuantity(quantity);
   return gem;
  }
  
 public virtual void  Awake () {
  sprite = GetComponent(typeof(tk2dSprite)) as tk2dSprite;  
  EventManager.subscribe("showOverlay", onShowOverlay, this);
  EventManager.subscribe("powerupSelectedDone", onHideOverlay, this);
  EventManager.subscribe("turnStart", onTurnStart, this);
  EventManager.subscribe("fullRespawn", onTurnStart, this);
  EventManager.subscribe("tutorialStart", onTurnStart, this); 
 }
 
 public virtual void  Start () {
  originalColor = sprite.color;
  originalScale = sprite.visibleSize;
  // Reads the starting quantity from the sprite placed in the scene, so sprite gem_4 gives a
  // quantity of 4.
  updateQuantity();
  anim = GetComponent(typeof(tk2dSpriteAnimator)) as tk2dSpriteAnimator;
  updateAnimation();
  anim.AnimationCompleted = onAnimationComplete;
  // Spawned gems wait magnetizationDelay seconds before they can be collected, while placed gems
  // are collectable at once.
  if (wasSpawned) {
   StartCoroutine(lateEnable());
   }
  else {
   available = true;
  }
 }
 
 public virtual void  OnLevelWasLoaded () {
  replayManager = ReplayManager.instance;
  config = replayManager.config;
  turnLogic = replayManager.turnLogic;
  if (config) {
   config.applyOverrides(this);
  } 
}
 
 public virtual IEnumerator lateEnable () {
  yield return new WaitForSeconds(magnetizationDelay);
  available = true;
 }
 
 public virtual void setDisabled() {
  available = false;
  gameObject.layer = LayerManager.Disabled;
  transform.localPosition = originalPosition;
 }
 
 public virtual void  OnTriggerEnter (Collider other) {
  var moonster = other.GetComponent(typeof(Moonster)) as Moonster;
  // available is cleared first, so further triggers are ignored until the gem is activated again.
  if (moonster && gameObject.layer==LayerManager.Metallic && available && moonster.isCurrentPlayer) {
   available = false;
   anim.Play(overAnimation + quantity);
   AudioSource.PlayClipAtPoint(getGemPickupSound(moonster), Camera.mainCamera.transform.position);
   if (quantity > 4) {
     AudioSource.PlayClipAtPoint(moonster.excitedSounds[UnityEngine.Random.Range(0,moonster.excitedSounds.Length)], Camera.mainCamera.transform.position, moonster.vocalsVolume);
   }
   EventManager.trigger("onGemCollection", new UnityScript.Lang.Array(new object[] { quantity, false, false }));
   moonster.updateQuantity(quantity);
   moonster.playMoonsterAnimation("yummy");
   if (gameObject.tag == "SpawnedGem") {
     Destroy(gameObject);
   } else {
     if (!wasSpawned && turnLogic) {
      gemsCollectedSinceLastRespawn++;
      // This uses integer arithmetic. With 50 gems and a respawnThreshold of 30, 50*30/100 = 15,
      // so the 16th pickup raises fullRespawn, which resets the count through onTurnStart.
      if (gemsCollectedSinceLastRespawn > replayManager.allGems.Length*turnLogic.respawnThreshold/100) {
       gemsCollectedSinceLastRespawn = 0;
       EventManager.trigger("fullRespawn");
      }
    }
   }
  }
 }

 public virtual void onTurnStart() {
  gemsCollectedSinceLastRespawn = 0;
  // The position at turn start is where setDisabled later moves the gem back to.
  originalPosition = transform.localPosition;
  activate();
 }
 
 public virtual void activate () {
  gameObject.layer = LayerManager.Metallic;
  available = true;
  if (config && !config.tutorial && !wasSpawned) {
   // Random.value*100 lies between 0 and 100, so a jackpotChance of 5 makes about 5 in 100
   // activations worth ten times the multiplier.
   if (UnityEngine.Random.value * 100 <= config.jackpotChance) {
    updateQuantity(10*turnLogic.multiplier);
   } else {
    updateQuantity(1*turnLogic.multiplier);
   }
  }
 }

 public virtual void updateQuantity() {
  string quantityText = sprite.GetCurrentSpriteDef().name.Replace("gem_",string.Empty);
  updateQuantity(UnityBuiltins.parseInt(quantityText));
 } 

 public virtual void updateAnimation() {
  if (anim) {
   if (isSuperJackpot) {
     anim.DefaultClipId = anim.GetClipIdByName("SuperJackpot_gem_blink");
     anim.Play();
   } else {
    // The completion handler is called by hand after stopping, so a collecting clip still disables
    // the gem and schedules reactivation.
    if (anim.Playing) { 
     anim.Stop();
     onAnimationComplete(anim, anim.CurrentClip);
    }
    anim.DefaultClipId = anim.GetClipIdByName(overAnimation + quantity);
    sprite.SetSprite("gem_" + quantity);
   }
  }
 }

 public virtual void updateQuantity(int value) {
  SphereCollider hitbox = GetComponent(typeof(SphereCollider)) as SphereCollider;
  // A value with no gem_N sprite leaves the quantity and hitbox unchanged and only logs an error.
  var spriteUpdated = sprite.SetSprite("gem_" + value);
  if (spriteUpdated) {
   quantity = value;
   // Quantities without a case here, such as 3, keep the previous radius.
   switch (quantity) {
    case 1:
     hitbox.radius = 10f;
    break;
    case 2:
     hitbox.radius = 15f;
    break;
    case 4:
     hitbox.radius = 18f;
    break;
    case 10:
     hitbox.radius = 28f;
    break;
    case 20:
     hitbox.radius = 34f;
    break;
    case 40:
     hitbox.radius = 42f;
    break;
   }
   updateAnimation();
  } else {
   Debug.LogError("Could not find sprite gem_" + value);
  }
 }

 public virtual int getQuantity() {
  return quantity;
 }
 
 public virtual void onAnimationComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
  // Only collecting clips disable the gem, but every completed clip outside the tutorial starts
  // recreateCoroutine.
  if (clip.name.StartsWith(overAnimation)) {
   setDisabled();
   anim.StopAndResetFrame();
  }
  // config must be set!
  if (!config.tutorial) StartCoroutine(recreateCoroutine());
 }
 
 public virtual IEnumerator recreateCoroutine () {
  // A respawnRate of zero or less leaves the gem inactive until the next turn-start event.
  if (config.respawnRate > 0) {
   yield return new WaitForSeconds(config.respawnRate);
   activate();
  }
 }

 public virtual AudioClip getGemPickupSound (Moonster moonster){
  AudioClip result = null;
  float currentTime = Time.time;
  // Small gems step through gemSounds while pickups come within secondsToRestartSoundSeqeunce of
  // each other, and a longer gap restarts at 0. With 3 clips the order is 0, 1, 2, then random
  // picks. The time is stored on the moonster, so the sequence spans all gems.
  if (quantity < 10) {
   if (currentTime > moonster.lastGemSoundPlayTime + secondsToRestartSoundSeqeunce) {
    moonster.gemSoundIndex = 0;
   } else if(moonster.gemSoundIndex >= gemSounds.Length - 1) {
    moonster.gemSoundIndex = UnityEngine.Random.Range(0, gemSounds.Length);
   } else {
    moonster.gemSoundIndex++;
   }
   result = gemSounds[moonster.gemSoundIndex];
  } else {
   result = jackpotSounds[UnityEngine.Random.Range(0, jackpotSounds.Length)];
  }
  moonster.lastGemSoundPlayTime = currentTime;
  return result;
 }

 public virtual void onShowOverlay() {
  if (!config) OnLevelWasLoaded();
  if (config && !config.tutorial) {
   sprite.color = new Color(0, 255, 255, 1);
   sprite.scale = new Vector3(0.7f, 0.7f, 1);
   // While the overlay shows, the gem moves one unit down in z, and onHideOverlay moves it back by
   // one.
   var nextZPosition = transform.localPosition.z - 1;
   var nextPosition = transform.localPosition;
   nextPosition.z = nextZPosition;
   transform.localPosition = nextPosition;
  }
 }

 public virtual void onHideOverlay() {
  if (!config) OnLevelWasLoaded();
  if (config && !config.tutorial) {
   sprite.color = originalColor;
   sprite.scale = originalScale;
   var nextZPosition = transform.localPosition.z + 1;
   var nextPosition = transform.localPosition;
   nextPosition.z = nextZPosition;
   transform.localPosition = nextPosition;
  }
 }

 public virtual void onMultiplyActivated() {
  // Rescales to the current multiplier, keeping a gem worth 10 or more at the jackpot level.
  if (quantity >= 10) updateQuantity(10*turnLogic.multiplier);
  else updateQuantity(1*turnLogic.multiplier);
 }
}
