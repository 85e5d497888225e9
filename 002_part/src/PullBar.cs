/*
 * Shows the current player's remaining pulls as indicator cells and, during action mode, swaps
 * them for a shrinking timer bar. Start wires each indicator's animator so every finished clip
 * calls updateIndication, registers with the sibling Moonster and subscribes to pull and
 * action-mode events. The pull events only play clips, and the resting sprites come from
 * updateIndication. activateActionMode starts a CountdownTimer whose end raises actionModeEnded.
 * onActionModeEnded then raises actionModeDeactivated, making updateVisiblity switch back to the
 * cells. In tutorial mode the current player's bar also shows a coach annotation with the moves
 * left.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

public class PullBar : MonoBehaviour
{
public CountdownTimer actionModeTimer;
private Moonster _moonster;
private tk2dSprite sprite;
private Component[] pullIndications;
private TrackingHud fillerTrackingHud;
private tk2dSprite front;
private Config config;
private Annotation annotation;
private Vector3 originalInitialSize;
private TrackingHud trackingHud;
private bool duringSuperSundrop;
private bool isActionModeAboutToEndTriggered = false;

private ThiefTimeOverlay thiefTimeOverlay;

private Tweener activeAnimation;

/// <summary>
/// True only while a timer has been created and is counting, so it is false before the first
/// activateActionMode.
/// </summary>
public bool inActionMode {
	get {
		bool isRunning = actionModeTimer != null;
		if (isRunning) isRunning = actionModeTimer.isRunning;
		return isRunning;
	}
}

public virtual void Start () {
	
	pullIndications = GetComponentsInChildren(typeof(PullIndicator));
	tk2dSpriteAnimator spriteAnimator = null;
	foreach (PullIndicator pi in pullIndications) {
		spriteAnimator = (tk2dSpriteAnimator) pi.GetComponent(typeof(tk2dSpriteAnimator));
		// Every clip end, such as addPull or removePull, resets all cells to the sprites
		// updateIndication computes from the current pull count.
		spriteAnimator.AnimationCompleted = delegate(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) { updateIndication(); };
	}
	
	// Under a parent named Target_Moonster, the filler and front are not looked up and stay null.
	if (transform.parent.name != "Target_Moonster") {
		fillerTrackingHud = (TrackingHud) transform.Find("PullBarFiller").GetComponent(typeof(TrackingHud));
		front = (tk2dSprite) transform.Find("PullBarFront").GetComponent(typeof(tk2dSprite));
	}
	
	_moonster = (Moonster) transform.parent.GetComponentInChildren(typeof(Moonster));
	_moonster.registerPullBar(this);
	
	config = (Config) FindObjectOfType(typeof(Config));
	if (config.tutorial && _moonster.isCurrentPlayer) {
		annotation = AnnotationManager.getAnnotation(gameObject, gameObject.transform.parent, AnnotationTypes.Pullbar);
		EventManager.subscribe("showCoachSign", showAnnotation, this);
		EventManager.subscribe("redo", hideAnnotation, this);
		EventManager.subscribe("coachSequenceDone", hideAnnotation, this);
	}
	
	EventManager.subscribe("removeHalfPull", onRemoveHalfPull, this);
	EventManager.subscribe("removePull", onRemovePull, this);
	EventManager.subscribe("restorePull", onRestorePull, this);
	EventManager.subscribe("addPull", onAddPull, this);
	
	EventManager.subscribe("actionModeEnded", onActionModeEnded, this);
	EventManager.subscribe("actionModeDeactivated", updateVisiblity, this);
	
	trackingHud = (TrackingHud) GetComponent(typeof(TrackingHud));
	// The size before any pulse, used by animate as the base it enlarges from and returns to.
	originalInitialSize = trackingHud.initialSize;
}

public virtual void Update () {
	// The filler is frozen while a modal popup is open.
	if (inActionMode && !config.modalPopupActive) {
		setFillerPercentage(actionModeTimer.remainingTime / actionModeTimer.duration);
		// The about-to-end event fires once per action mode; updateVisiblity clears the flag for
		// the next one.
		if ((actionModeTimer.remainingTime < config.durationBeforeActionTimeCompleteToStartBlinking) && !isActionModeAboutToEndTriggered) {
			isActionModeAboutToEndTriggered = true;
			EventManager.trigger("actionModeAboutToEnd");
		}
	}
}

public virtual void setFillerPercentage(float percentage) {
	// Width is the percentage of 80 truncated to an int, with height 16, and the offset keeps the
	// left edge at -40. At 0.5: size 40, offset (40-80)/2 = -20, spanning -40 to 0, while full
	// size 80 has offset 0. The halving is integer division, so size 79 gives offset 0.
	int size = (int) (percentage * 80);
	
	fillerTrackingHud.initialSize = new Vector3(size, 16, 1);
	fillerTrackingHud.screenOffset = new Vector3((size - 80) / 2, 0, -0.05f);
}

public virtual void onActionModeEnded() {
	if (_moonster.isCurrentPlayer) {
		// A player whose pulls ran out gets exactly one back; any higher count is left unchanged.
		if (_moonster.remainingPulls < 1) {
			_moonster.remainingPulls = 1;
			updateIndication();
		}
		
		// Raised only by the current player's bar, after which every subscribed bar runs
		// updateVisiblity.
		EventManager.trigger("actionModeDeactivated");
	}
}

public virtual void updateVisiblity() {
	if (_moonster.isCurrentPlayer && !config.overviewActive) {
		gameObject.layer = LayerManager.Default;
		
		// During action mode the filler and front are shown and the pull cells moved to the
		// disabled layer; otherwise the reverse.
		if (inActionMode) {
			fillerTrackingHud.gameObject.layer = LayerManager.Default;
			front.gameObject.layer = LayerManager.Default;
			foreach (Component pi in pullIndications) pi.gameObject.layer = LayerManager.Disabled;
		} else {
			fillerTrackingHud.gameObject.layer = LayerManager.Disabled;
			front.gameObject.layer = LayerManager.Disabled;
			foreach (Component pi in pullIndications) pi.gameObject.layer = LayerManager.Default;
		}
	} else {
		// Any bar of a non-current player, or any bar while the overview is active, is hidden by
		// moving its whole hierarchy to the disabled layer.
		LayerManager.recursiveSetLayer(transform, LayerManager.Disabled);
	}
	
	isActionModeAboutToEndTriggered = false;
}

public virtual void updateIndication() {
	tk2dSprite sprite = null;
	
	bool isDragging = ((DragToMove) _moonster.GetComponent(typeof(DragToMove))).isDragging;
	
	// Example with 2 pulls: cells 1 and 2 full and cell 3 empty, or, while dragging, cell 2 shows
	// the emptying sprite instead. Counts above 3 are treated as 3.
	int remainingPulls = Mathf.Clamp(_moonster.remainingPulls, 0, 3);
	
	foreach (PullIndicator pi in pullIndications) {
		sprite = (tk2dSprite) pi.GetComponent(typeof(tk2dSprite));
		if (isDragging && pi.index == remainingPulls) {
			sprite.SetSprite("pull_4_emptying");
		} else if (pi.index <= remainingPulls) {
			sprite.SetSprite("pull_1_full");
		} else {
			sprite.SetSprite("pull_6_empty");
		}
	}
}

public virtual void activateActionMode() {
	activateActionMode(config.thiefDuration);
}

public virtual void activateActionMode(float duration) {

	// The overlay is created from Resources on the first call only and reused afterward.
	if (!thiefTimeOverlay) {
		thiefTimeOverlay =  (ThiefTimeOverlay) ((GameObject) Instantiate(Resources.Load("ThiefTimeOverlay") as GameObject)).GetComponent(typeof(ThiefTimeOverlay));
		thiefTimeOverlay.transform.parent = GameObject.Find("Playground").transform;
	}

	EventManager.trigger("actionModeStarted");
	
	// The timer is added once and reused, so a later call restarts it. Its end raises
	// actionModeEnded, which this bar handles.
	if (!actionModeTimer) {
		actionModeTimer = (CountdownTimer) gameObject.AddComponent(typeof(CountdownTimer));
		actionModeTimer.eventName = "actionModeEnded";
	}

	actionModeTimer.startCounting(duration);
	
	updateVisiblity();
	setFillerPercentage(1);
}

public virtual void onRemovePull() {
	if (_moonster.isCurrentPlayer && !inActionMode) {
		// Animates the cell at the current count, clamped to 1 through 3; the clip's end then
		// calls updateIndication.
		tk2dSpriteAnimator spriteAnimator = (tk2dSpriteAnimator) getPullIndicator(_moonster.remainingPulls).GetComponent(typeof(tk2dSpriteAnimator));
		spriteAnimator.Play("removePull");
	}
}

public virtual void onRemoveHalfPull() {
	if (_moonster.isCurrentPlayer && !inActionMode) {
		tk2dSpriteAnimator spriteAnimator = (tk2dSpriteAnimator) getPullIndicator(_moonster.remainingPulls).GetComponent(typeof(tk2dSpriteAnimator));
		spriteAnimator.Play("removeHalfPull");
	}
}

public virtual void onRestorePull() {
	if (_moonster.isCurrentPlayer && !inActionMode) {
		tk2dSpriteAnimator spriteAnimator = (tk2dSpriteAnimator) getPullIndicator(_moonster.remainingPulls).GetComponent(typeof(tk2dSpriteAnimator));
		spriteAnimator.Play("restorePull");
	}
}

public virtual void onAddPull() {
	tk2dSpriteAnimator spriteAnimator = null;
	int index;
	
	if (_moonster.isCurrentPlayer && !inActionMode) {
		
		// While dragging, a gained pull swaps two cells instead of playing addPull on one.
		if (_moonster.dragToMove.isDragging) {
			index = _moonster.remainingPulls;
			
			switchCells(index);
			
			if (!config.tutorial) _moonster.collectedSomethingThisPull = true;
			return;
		}

		index = _moonster.remainingPulls;
		spriteAnimator = (tk2dSpriteAnimator) getPullIndicator(index).GetComponent(typeof(tk2dSpriteAnimator));
		spriteAnimator.Play("addPull");
	} 
	
	// Set even when this is not the current player or action mode is on, since it sits outside the
	// check.
	if (!config.tutorial) _moonster.collectedSomethingThisPull = true;
}

public virtual PullIndicator getPullIndicator(int index) {
	// Out-of-range counts map to the nearest cell: 0 gives cell 1 and 5 gives cell 3.
	index = Mathf.Clamp(index, 1, 3);
	
	foreach (PullIndicator pi in pullIndications) {
		if (index == pi.index) return pi; 
	}
	
	throw new Exception("No pullIndication for index = " + index);
}

public virtual void switchCells(int index) {
	PullIndicator currentCell = getPullIndicator(index);
	// At index 1 both lookups clamp to cell 1, so both clips are played on that same cell.
	PullIndicator otherCell = getPullIndicator(index - 1);
	
	((tk2dSpriteAnimator) otherCell.GetComponent(typeof(tk2dSpriteAnimator))).Play("addPull"); 
	((tk2dSpriteAnimator) currentCell.GetComponent(typeof(tk2dSpriteAnimator))).Play("removeHalfPull");
	
}

public virtual void showAnnotation(CoachSignTypes signType) {
	string msg = null;
	
	if (signType == CoachSignTypes.Pullbar && !annotation.isShowing) {
		// Example: 3 pulls gives "3 MOVES LEFT", 1 gives "1 MOVE LEFT", and 0 or fewer gives "OUT
		// OF MOVES".
		if (_moonster.remainingPulls > 1) msg = _moonster.remainingPulls + " MOVES LEFT";
		else if (_moonster.remainingPulls == 1) msg = "1 MOVE LEFT";
		else msg = "OUT OF MOVES";
		
		annotation.show(msg, false, (Color) _moonster.appearance.primaryBodyColor, false);
	}
}

public virtual void hideAnnotation() {
	if (annotation.isShowing) annotation.hide();
}

public virtual void animate() {
	Vector3 enlargedInitialSize = originalInitialSize + new Vector3(0.5f, 0.5f, 0);
	
	// Grows initialSize by 0.5 on x and y over 0.5 seconds, shrinks back over 0.5 seconds, then
	// calls itself, so the pulse repeats once a second with activeAnimation holding the running
	// tween.
	activeAnimation = HOTween.To(trackingHud, 0.5f, new TweenParms()
		.Prop("initialSize", enlargedInitialSize)
		.OnComplete(delegate() {
			activeAnimation = HOTween.To(trackingHud, 0.5f, new TweenParms()
				.Prop("initialSize", originalInitialSize)
				.OnComplete(animate));
	}));
}	
	
public virtual void Main() {}

}
