/*
 * Runs the main action button of the comparison screen, which shows a label and runs a single
 * stored callback when clicked. One of the set... methods picks the label and the callback.
 * setEnabled(true) then subscribes to clicks and shows the button. A click disables the button
 * again before the callback runs, so each enable allows one press.
 */
using UnityEngine;
using System;

#pragma warning disable 168
#pragma warning disable 219
[Serializable]
public partial class ActionButton : MonoBehaviour {
    public bool isEnabled = false;
    public tk2dTextMesh buttonText;
    
	private ComparisonScreen comparisonScreen;
	private tk2dUIItem uiItem;
	private tk2dSprite buttonGraphic;
	/// <summary>
	/// Callback for the next click, assigned only by the set... methods; onClick calls it without a
	/// null check.
	/// </summary>
	private Boo.Lang.ICallable action;

	/// <summary>
	/// Unity calls OnEnable before Start, so uiItem is already assigned when setEnabled(false)
	/// unsubscribes and hides the button here.
	/// </summary>
	void Start() {
		comparisonScreen = (ComparisonScreen)FindObjectOfType(typeof(ComparisonScreen));
		buttonGraphic = (tk2dSprite)transform.GetComponentInChildren(typeof(tk2dSprite));
		buttonText = (tk2dTextMesh)transform.GetComponentInChildren(typeof(tk2dTextMesh));
		setEnabled(false);
	}

	/// <summary>
	/// Routes both states through the Unity callback methods, so enabling subscribes to clicks and
	/// makes the renderers visible, and disabling does the reverse.
	/// </summary>
	public void setEnabled(bool value) {
		isEnabled = value;
		if (isEnabled) {
			OnEnable();
		} else {
			OnDisable();
		}
	}

	public void OnEnable() {
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		uiItem.OnClickUIItem += onClick;
		show();
	}

	public void OnDisable() {
		uiItem.OnClickUIItem -= onClick;
		hide();
	}

	/// <summary>
	/// isEnabled is cleared before the callback runs, so further clicks do nothing until something
	/// calls setEnabled(true) again.
	/// </summary>
	public void onClick(tk2dUIItem item) {
		if (isEnabled) {
			isEnabled = false;
			action.Call(new object[0]);
		}
	}

	public void onContinueBtnPressed() {
		FlowManager.setScreenPhase("backClicked");
		setEnabled(false);
		EventManager.trigger("comparisonAd");
	}

	public void onPreWinSequenceBtnPressed() {
		setEnabled(false);
		comparisonScreen.shareButton.SetActive(false);
		comparisonScreen.winBackground.startSequence();
	}

	/// <summary>
	/// This and the other set... methods change only the label and the callback; they never enable
	/// the button.
	/// </summary>
	public void setReplayButton(bool tutorial) {
		if (tutorial) {
			buttonText.text = "RIVAL'S TURN";
		} else {
			buttonText.text = "RECAP";
		}
		buttonText.Commit();
		action = EventCallback.From(comparisonScreen.onActionButtonPressed);
	}

	public void setPlayButton(bool tutorial) {
		if (tutorial && FlowManager.getCurrentTutorialLevel() == 0) {
			buttonText.text = "LET'S START";
		} else {
			buttonText.text = "PLAY";
		}
		buttonText.Commit();
		action = EventCallback.From(comparisonScreen.onActionButtonPressed);
	}

	public void setDoneTutorialButton() {
		buttonText.text = "NEXT";
		buttonText.Commit();
		action = EventCallback.From(comparisonScreen.onActionButtonPressed);
	}

	public void setWaitingForPlayers() {
		buttonText.text = "NEXT";
		buttonText.Commit();
		action = EventCallback.From(onContinueBtnPressed);
	}

	public void setPreWinSequence() {
		buttonText.text = "NEXT";
		buttonText.Commit();
		action = EventCallback.From(onPreWinSequenceBtnPressed);
	}

	public void setRematchButton() {
		buttonText.text = "REMATCH";
		buttonText.Commit();
		action = EventCallback.From(comparisonScreen.onRematch);
	}

	/// <summary>
	/// Moves every object with a renderer under this button, and the button itself, to layer 9;
	/// show puts them back on layer 0.
	/// </summary>
	public void hide() {
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		foreach (Component renderer in renderers) {
			renderer.gameObject.layer = 9;
		}
		gameObject.layer = 9;
	}

	public void show() {
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		gameObject.layer = 0;
		foreach (Component renderer in renderers) {
			renderer.gameObject.layer = 0;
		}
	}
}
