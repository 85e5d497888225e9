/*
 * Links a ToggleTimer on the same object to the moonster's visibility. When the timer enables, the
 * moonster blinks out and moves to the Ghost layer. When it disables, the moonster blinks in and
 * returns to its player layer. Destroying this component restores visibility and stops the timer.
 */
using System;
using UnityEngine;

[Serializable]
public partial class Ghost : MonoBehaviour
{

  Moonster moonster;
  int playerNumber;
  MoonsterAppearance appearance;

  public virtual void Awake () {
    var toggleTimer = GetComponent(typeof(ToggleTimer)) as ToggleTimer;
    moonster = GetComponent(typeof(Moonster)) as Moonster;
    playerNumber = moonster.playerNumber;
    appearance = moonster.appearance;
    toggleTimer.onEnable = new CallableAction(blinkOut);
    toggleTimer.onDisable = new CallableAction(blinkIn);
    StartCoroutine(toggleTimer.run());
  }

  public virtual void blinkOut() {
      appearance.blinkOut();
      gameObject.layer = LayerManager.Ghost;
  }
  
  public virtual void blinkIn() {
    appearance.blinkIn();
    // A moonster that is mid-jump keeps its current layer here.
    if (!moonster.inJump) {
     gameObject.layer = LayerManager.Player[playerNumber];
    } 
  }

 	public virtual void OnDestroy () {
 	 blinkIn();
 	 var toggleTimer = GetComponent(typeof(ToggleTimer)) as ToggleTimer;
 	 toggleTimer.stop();
 	}
}
