/*
 * Plays a short two-part summary of the last turn: gems the active player collected and gems taken
 * from the opponent. setup works out both counts by comparing the replay manager's history-item
 * scores with the current scores. It then colours both items with the active player's body colour,
 * loads appearances for three moonster displays and greys out any item whose count is zero. show
 * is a coroutine that reveals the items in timed steps with sounds, then sets isDone and triggers
 * "turnSummaryDone". setup must run before show, because show uses activePlayerObject assigned in
 * setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Boo.Lang.Runtime;

[System.Serializable]
public class TurnSummary : MonoBehaviour {

	public bool isVisible;
	public bool isDone;
	public AudioClip powerupItemSound;
	public AudioClip gemCollectedItemSound;
	public AudioClip gemSnatchedItemSound;

	private ComparisonScreen comparisonScreen;
	private tk2dBaseSprite gemCollectedItem;
	private tk2dTextMesh gemCollectedItemNumber;
	private tk2dBaseSprite gemCollectedItemHighlight;
	private tk2dBaseSprite gemCollectedItemRay;
	private tk2dTextMesh gemCollectedItemLabel;
	private ComparisonUser inactivePlayerObject;
	private ComparisonUser activePlayerObject;
	private MoonsterAppearance gemCollectorMoonster;
	private MoonsterAppearance gemVictimMoonster;
	private MoonsterAppearance gemStealingMoonster;
	private tk2dBaseSprite gemStolenItem;
	private tk2dTextMesh gemStolenItemNumber;
	private tk2dBaseSprite gemStolenItemHighlight;
	private tk2dBaseSprite gemStolenItemRay;
	private tk2dTextMesh gemStolenItemLabel;
	private int gemsStolen;

	// Main methods
	public virtual void Awake () {
		comparisonScreen = (ComparisonScreen)FindObjectOfType (typeof(ComparisonScreen));
		gemCollectedItem = (tk2dBaseSprite)GameObject.Find ("GemCollectedItem").GetComponent (typeof(tk2dBaseSprite));
		gemCollectedItemNumber = (tk2dTextMesh)gemCollectedItem.transform.Find ("Rays/Number").GetComponent (typeof(tk2dTextMesh));
		gemCollectedItemHighlight = (tk2dBaseSprite)gemCollectedItem.transform.Find ("Highlight").GetComponent (typeof(tk2dBaseSprite));
		gemCollectedItemRay = (tk2dBaseSprite)gemCollectedItem.transform.Find ("Rays").GetComponent (typeof(tk2dBaseSprite));
		gemCollectedItemLabel = (tk2dTextMesh)gemCollectedItem.transform.Find ("Label").GetComponent (typeof(tk2dTextMesh));
		gemCollectorMoonster = (MoonsterAppearance)gemCollectedItem.GetComponentInChildren (typeof(MoonsterAppearance));

		gemStolenItem = (tk2dBaseSprite)GameObject.Find ("GemStolenItem").GetComponent (typeof(tk2dBaseSprite));
		gemStolenItemNumber = (tk2dTextMesh)gemStolenItem.transform.Find ("Rays/Number").GetComponent (typeof(tk2dTextMesh));
		gemStolenItemHighlight = (tk2dBaseSprite)gemStolenItem.transform.Find ("Highlight").GetComponent (typeof(tk2dBaseSprite));
		gemStolenItemRay = (tk2dBaseSprite)gemStolenItem.transform.Find ("Rays").GetComponent (typeof(tk2dBaseSprite));
		gemStolenItemLabel = (tk2dTextMesh)gemStolenItem.transform.Find ("Label").GetComponent (typeof(tk2dTextMesh));
		gemStealingMoonster = (MoonsterAppearance)gemStolenItem.transform.Find ("StealingMoonster").GetComponent (typeof(MoonsterAppearance));
		gemVictimMoonster = (MoonsterAppearance)gemStolenItem.transform.Find ("VictimMoonster").GetComponent (typeof(MoonsterAppearance));
		// Both items start inactive until show reveals them.
		hide ();
	}

	public virtual void Update () {

	}

	// Custom methods
	public virtual void setup () {
		Color color = new Color ();
		int[] historyScores = comparisonScreen.replayManager.currentHistoryItem.state.moonsterScores;
		int[] currentScores = comparisonScreen.replayManager.currentState.moonsterScores;
		int activePlayerNumber = comparisonScreen.replayManager.currentHistoryItem.state.currentPlayerNumber;

		// Players are indexed 0 and 1, so 1 - activePlayerNumber is the opponent. For example,
		// with history [5,7], current [9,4] and player 0 active, 3 gems were stolen and 9-5-3 = 1
		// was earned, because stolen gems are subtracted from the active player's gain.
		gemsStolen = historyScores [1 - activePlayerNumber] - currentScores [1 - activePlayerNumber];
		int gemsEarned = currentScores [activePlayerNumber] - historyScores [activePlayerNumber] - gemsStolen;
		// Every object whose number is not the active one is treated as the inactive player; with
		// more than one, the last wins.
		foreach (ComparisonUser pObject in comparisonScreen.allPlayerObjects) {
			if (pObject.playerNumber == activePlayerNumber) {
				activePlayerObject = pObject;
			} else {
				inactivePlayerObject = pObject;
			}
		}

		color = (Color)activePlayerObject.moonsterAppearance.primaryBodyColor;
		gemCollectedItem.color = color;
		gemStolenItem.color = color;
		gemCollectedItemHighlight.color = color;
		gemStolenItemHighlight.color = color;
		// Highlights start on here, and show turns each one off as the next step begins.
		gemCollectedItemHighlight.renderer.enabled = true;
		gemStolenItemHighlight.renderer.enabled = true;

		gemCollectedItemNumber.text = gemsEarned.ToString ();
		gemCollectedItemNumber.Commit ();

		// Appearances arrive through callbacks, possibly after setup returns; the active player's
		// appearance drives the collector and stealing moonsters, and the opponent's drives the
		// victim.
		CustomizationLogic.getAppearanceByPlayerNumber (activePlayerObject.playerNumber, delegate(SimpleJSON.JSONNode appearance) {
			gemCollectorMoonster.load (appearance);
			gemStealingMoonster.load (appearance);
		}, this);
		CustomizationLogic.getAppearanceByPlayerNumber (inactivePlayerObject.playerNumber, delegate(SimpleJSON.JSONNode appearance) {
			gemVictimMoonster.load (appearance);
		}, this);

		if (gemsEarned == 0) {
			setCollectedNone ();
		}

		gemStolenItemNumber.text = gemsStolen.ToString ();
		gemStolenItemNumber.Commit ();
		if (gemsStolen == 0) {
			setStolenNone ();
		}
	}

	public virtual void hide () {
		isVisible = false;
		gemCollectedItem.gameObject.SetActive (false);
		gemStolenItem.gameObject.SetActive (false);
	}

	public virtual IEnumerator show () {
		isVisible = true;
		// Timeline: after 0.3s the collected item appears with the powerup sound; 0.6s later its
		// highlight goes off and the stolen item appears; another 0.6s later the stolen highlight
		// goes off, then the summary completes about 1.5s after start.
		yield return new WaitForSeconds (0.3f);
		activePlayerObject.moonsterAppearance.updateFace (MoonsterFaceStates.face_happy_up);
		gemCollectedItem.gameObject.SetActive (true);
		AudioSource.PlayClipAtPoint (powerupItemSound, Camera.mainCamera.transform.position);
			
		yield return new WaitForSeconds (0.6f);

		gemCollectedItemHighlight.renderer.enabled = false;
		gemStolenItem.gameObject.SetActive (true);
		AudioSource.PlayClipAtPoint (gemCollectedItemSound, Camera.mainCamera.transform.position);
		yield return new WaitForSeconds (0.6f);
		gemStolenItemHighlight.renderer.enabled = false;
		AudioSource.PlayClipAtPoint (gemSnatchedItemSound, Camera.mainCamera.transform.position);
			
		completeTurnSummary ();
	}

	public virtual void setCollectedNone () {
		gemCollectedItemRay.renderer.enabled = false;
		// A zero count is shown greyed out, in black at 0.4 alpha, with its rays hidden.
		gemCollectedItemNumber.color = new Color (0, 0, 0, 0.4f);
		gemCollectedItemLabel.color = new Color (0, 0, 0, 0.4f);
	}

	public virtual void setStolenNone () {
		gemStolenItemRay.renderer.enabled = false;
		// With nothing stolen, neither the stealing nor the victim moonster is shown.
		gemStealingMoonster.gameObject.SetActive (false);
		gemVictimMoonster.gameObject.SetActive (false);
		gemStolenItemNumber.color = new Color (0, 0, 0, 0.4f);
		gemStolenItemLabel.color = new Color (0, 0, 0, 0.4f);
	}

	public virtual void completeTurnSummary () {
		// Listeners of "turnSummaryDone" can proceed once isDone is set.
		isDone = true;
		EventManager.trigger ("turnSummaryDone");
	}
}
