/*
 * Drives the back button, which sends the player to the session list from the comparison screen or
 * closes the level-up screen. setEnabled dims the icon and turns the collider off or on. Click,
 * press and release handlers stay subscribed while the component is active, and the click handler
 * acts only when isEnabled is set.
 */
using UnityEngine;
using System;

[System.Serializable]
public partial class BackButton : MonoBehaviour {
	public bool isEnabled = false;
	private tk2dUIItem uiItem;
	private tk2dBaseSprite buttonGraphic;
	private tk2dBaseSprite icon;
	private ComparisonScreen comparisonScreen;
	private LevelUpScreen levelUpScreen;

	void Start() {
		buttonGraphic = (tk2dBaseSprite)transform.Find("ButtonGraphic").GetComponent(typeof(tk2dBaseSprite));
		icon = (tk2dBaseSprite)buttonGraphic.transform.Find("Icon").GetComponent(typeof(tk2dBaseSprite));
		comparisonScreen = (ComparisonScreen)FindObjectOfType(typeof(ComparisonScreen));
		levelUpScreen = (LevelUpScreen)FindObjectOfType(typeof(LevelUpScreen));
		setEnabled(false);
	}

	/// <summary>
	/// Disabled means the icon is drawn at half alpha and the collider is off, so the button no
	/// longer receives input; enabled restores full alpha and the collider.
	/// </summary>
	public void setEnabled(bool value) {
		isEnabled = value;
		if (isEnabled) {
			Color iconColor = icon.color;
			iconColor.a = 1;
			icon.color = iconColor;
			GetComponent<Collider>().enabled = true;
		} else {
			Color iconColor = icon.color;
			iconColor.a = 0.5f;
			icon.color = iconColor;
			GetComponent<Collider>().enabled = false;
		}
	}

	public void OnEnable() {
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		uiItem.OnClickUIItem += onClick;
		uiItem.OnDownUIItem += onDown;
		uiItem.OnUpUIItem += onUp;
	}

	public void OnDisable() {
		uiItem.OnClickUIItem -= onClick;
		uiItem.OnDownUIItem -= onDown;
		uiItem.OnUpUIItem -= onUp;
	}

	/// <summary>
	/// A ComparisonScreen found in Start means the button acts on the comparison screen; without
	/// one, it acts on the level-up screen instead.
	/// </summary>
	public void onClick(tk2dUIItem item) {
		if (isEnabled) {
			if (comparisonScreen) {
				deselectSession();
			} else {
				levelUpScreen.onLevelUpDoneButtonClick();
			}
		} else {
			Debug.Log("Trying to get back to session list, but the button is disabled");
		}
	}

	/// <summary>
	/// Pass-and-play only notifies the web view; the post-turn, post-rematch and pre-win states
	/// raise comparisonAd instead; any other state notifies the web view and raises
	/// sessionDeselection.
	/// </summary>
	public void deselectSession() {
		Debug.Log("Back to session list");
		FlowManager.setScreenPhase("backClicked");
		Config currentConfig = (Config)FindObjectOfType(typeof(Config));
		if (currentConfig.passAndPlay) {
			WebViewObject.send("onDeselectPassAndPlay");
		} else if (comparisonScreen.currentStateName == "postTurn" || comparisonScreen.currentStateName == "postRematch" || comparisonScreen.currentStateName == "preWinSequence") {
			EventManager.trigger("comparisonAd");
		} else {
			WebViewObject.send("deselectSession");
			EventManager.trigger("sessionDeselection");
		}
	}

	/// <summary>
	/// onDown and onUp swap the icon to its pressed sprite and back.
	/// </summary>
	public void onDown(tk2dUIItem item) {
		icon.SetSprite("icon_session_list_pressed");
	}

	public void onUp(tk2dUIItem item) {
		icon.SetSprite("icon_session_list");
	}
}
