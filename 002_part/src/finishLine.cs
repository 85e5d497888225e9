/*
 * Runs the finish gate, which shows as closed or open depending on whether the current player
 * holds the target quantity, and handles that player crossing it. Start caches child sprites and
 * scene objects, subscribes to events and begins closed. Event-driven calls to updateDoorsState
 * then switch the state. Entering with enough quantity marks the winner, hides it, and either
 * raises stashing in the tutorial or finishes the turn.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

[Serializable]
public partial class FinishLine : MonoBehaviour
{
 public AudioClip announcerSound;
 bool _isOpen = false;
 tk2dBaseSprite gate;
 tk2dTextMesh label;
 tk2dBaseSprite leftStar;
 tk2dBaseSprite rightStar;
 Config config;
 ReplayManager replayManager;
 EndTurnLogic endTurnLogic;
 /// <summary>
 /// The quantity needed to open the gate, set in Start from the tutorial threshold or the normal
 /// threshold.
 /// </summary>
 int targetGemToReach;
 BoxCollider gateBoxCollider;

 public virtual bool isOpen{
  get {return _isOpen;}
 }

	public virtual void Start () {
		GameObject currentPlayer = GameObject.FindGameObjectWithTag("CurrentPlayer");
		gate = transform.Find("Gate").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		label = transform.Find("Label").GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh;
		leftStar = label.transform.Find("StarLeft").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		rightStar = label.transform.Find("StarRight").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		gateBoxCollider = gate.GetComponent(typeof(BoxCollider)) as BoxCollider;
		config = FindObjectOfType(typeof(Config)) as Config;
		replayManager = FindObjectOfType(typeof(ReplayManager)) as ReplayManager;
		endTurnLogic = FindObjectOfType(typeof(EndTurnLogic)) as EndTurnLogic;
		
    EventManager.subscribe("redo", updateDoorsOnRedo, this);
    EventManager.subscribe("powerupSelectedDone", announceOpen, this);
		
		close();
		if (config) {
			if (config.tutorial) {
				targetGemToReach = config.tutorialWinThreshold;
				// In the tutorial the gate is rechecked whenever this player's moonster stops,
				// through an event named after its parent object.
				EventManager.subscribe("moonsterNotMoving" + currentPlayer.transform.parent.name, updateDoorsState, this);
			} else {
				targetGemToReach = config.winThreshold;
				EventManager.subscribe("updateDoorState", updateDoorsState, this);
			}
		}
		// When the line is turned 180 degrees, the label also gets a local z of 180, which adds up
		// to 360 so the text reads upright.
		if (Mathf.Approximately(transform.localEulerAngles.z, 180)) {
			var zAngle = 180;
			var labelRotation = label.transform.localEulerAngles;
			labelRotation.z = zAngle;
			label.transform.localEulerAngles = labelRotation;
		}

	}
	
	public virtual void  Update () {

	}

	public virtual void close() {
   _isOpen = false;
   gate.SetSprite("finishLineGate");
   // The closed and open states differ in the gate's local z (-0.1 here, 2 in open) and in whether
   // its box collider is enabled.
   float newDepth = -0.1f;
   Vector3 nextGatePosition = gate.transform.localPosition;
   nextGatePosition.z = newDepth;
   gate.transform.localPosition = nextGatePosition;
   
   leftStar.SetSprite("finishLineStarDisable");
   rightStar.SetSprite("finishLineStarDisable");
   label.color = new Color32(0, 0, 0, 100);
   gateBoxCollider.enabled = true;
	}

	public virtual void open() {
		_isOpen = true;
		gate.SetSprite("finishLineHole");
		float newDepth = 2f;
   Vector3 nextGatePosition = gate.transform.localPosition;
   nextGatePosition.z = newDepth;
   gate.transform.localPosition = nextGatePosition;
		leftStar.SetSprite("finishLineStarEnable");
		rightStar.SetSprite("finishLineStarEnable");
   label.color = new Color32(254, 205, 0, 255);
   gateBoxCollider.enabled = false;
		// Outside the tutorial, the announcement waits until the turn is ready. announceOpen runs
		// again on powerupSelectedDone, and its _isOpen check makes that call do nothing if the
		// gate has closed meanwhile.
		if (config.tutorial || replayManager.turnLogic.isReadyToPlay) {
 		announceOpen();
		}
	}

	 public virtual void announceOpen() {
      if (_isOpen) {
       AudioSource.PlayClipAtPoint (announcerSound, Camera.mainCamera.transform.position);
       EventManager.trigger ("finishLineOpened");
          }
      }
	
	public virtual void  updateDoorsState () {
  GameObject currentPlayer = GameObject.FindGameObjectWithTag("CurrentPlayer");
  // If no object is tagged CurrentPlayer, the gate is left as it is.
  if (!currentPlayer) { return; }
  Moonster moonster = (Moonster)currentPlayer.GetComponent(typeof(Moonster));
   if (moonster && moonster.quantity >= targetGemToReach) {
    // open and close run only on a change, so the announcement is not replayed on every update
    // event.
    if (!isOpen) {
     open();
    }
   } else if (isOpen) {
    close();
   }
  } 

 public virtual void OnTriggerEnter (Collider other) {
   Moonster moonster = (Moonster)other.GetComponent(typeof(Moonster));
   // winThreshold is tutorialWinThreshold in the tutorial, the same threshold the gate opens at.
   if (moonster && moonster.isCurrentPlayer && moonster.quantity >= config.winThreshold) {
    moonster.isWinner = true;
    moonster.rigidbody.velocity = Vector3.zero;
    moonster.hide();
    // This flag stays set until a redo event, where updateDoorsOnRedo clears it.
    config.modalPopupActive = true;
    playStashingAnimation();
    if (config.tutorial) {
     EventManager.trigger("stashing");
    } else {
     // stashCrystals is passed as a callback, so onTurnFinish decides when it runs.
     StartCoroutine(endTurnLogic.onTurnFinish(true, () => {
      moonster.stashCrystals();
     }));
    }
   }
 }

 public virtual void playStashingAnimation() {
  Debug.Log("PLAY STASHING ANIMATION!");
 } 

 public virtual void updateDoorsOnRedo() {
  config.modalPopupActive = false;
  updateDoorsState();
 }

}
