/*
 * Controls the moonster customization scene. It plays the intro and subscribes to the selectors'
 * events. It then triggers randomizeMoonster and applies the chosen colors and texture to
 * MoonsterAppearance. Static helpers resolve a player's appearance JSON from PlayerPrefs, or
 * request it from the web view, and pass it to a callback. onCustomizeDone saves the result and
 * loads the next level.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public partial class CustomizationLogic : MonoBehaviour {
	/// <summary>
	/// These static lookups are cached across calls and filled on first use.
	/// </summary>
	[NonSerialized]
	static ReplayManager replayManager;
	[NonSerialized]
	static Config config;
	private MoonsterAppearance moonster;
	/// <summary>
	/// nullColor marks that no texture color is currently substituted; conflictingColor holds the
	/// texture color that fixColorConflicts replaced.
	/// </summary>
	private Color32 nullColor = new Color32(1, 1, 1, 255);
	private Color32 conflictingColor = new Color32(1, 1, 1, 255);
	private GameObject spinner;
	private Fader fader;

	IEnumerator Start() {
		AnalyticsWrapper.sendEvent("intro:start");
		if (!SystemInfo.operatingSystem.Contains("Android OS 4.0")) {
			Handheld.PlayFullScreenMovie("Intro.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
		}
		moonster = (MoonsterAppearance)FindObjectOfType(typeof(MoonsterAppearance));
		spinner = GameObject.Find("Spinner").gameObject;
		fader = (Fader)FindObjectOfType(typeof(Fader));
		// These subscriptions come before randomizeMoonster is triggered, because the selectors
		// answer that event by raising bodyColorSelected, textureColorSelected and
		// textureSelected.
		EventManager.subscribe("bodyColorSelected", EventCallback.From<ColorBarItem>(onBodyColorSelected), this);
		EventManager.subscribe("textureColorSelected", EventCallback.From<ColorBarItem>(onTextureColorSelected), this);
		EventManager.subscribe("textureSelected", EventCallback.From<TextureBarItem>(onTextureSelected), this);
		EventManager.subscribe("customizeDone", EventCallback.From(onCustomizeDone), this);
		EventManager.trigger("randomizeMoonster");
		spinner.gameObject.SetActive(false);
		// The spinner is hidden, and after 0.25 s the screen fades over 1 s; analytics and the
		// customize timer start only after the fade.
		yield return new WaitForSeconds(0.25f);
		fader.fadeOut(1);
		yield return new WaitForSeconds(1);
		AnalyticsWrapper.sendEvent("customization:enter", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
		AnalyticsWrapper.startTimer("customize");
	}

	/// <summary>
	/// Wraps a plain delegate in a CallableHandler so both overloads share one path.
	/// </summary>
	public static void getActiveMoonsterAppearance(System.Delegate callback, object context) {
		getActiveMoonsterAppearance(new CallableHandler(callback), context);
	}

	/// <summary>
	/// In pass-and-play, the appearance comes from the current player's number; otherwise it is
	/// this device's saved appearance.
	/// </summary>
	public static void getActiveMoonsterAppearance(Boo.Lang.ICallable callback, object context) {
		if (((Config)FindObjectOfType(typeof(Config))).passAndPlay) {
			if (!replayManager) {
				replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
			}
			getAppearanceByPlayerNumber(replayManager.currentState.currentPlayerNumber, callback, context);
		} else {
			callback.Call(new object[] { JSON.Parse(PlayerPrefs.GetString("myMoonsterAppearance")) });
		}
	}

	public static void getAppearanceByPlayerNumber(int playerNumber, System.Delegate callback, object context) {
		getAppearanceByPlayerNumber(playerNumber, new CallableHandler(callback), context);
	}

	/// <summary>
	/// Resolution order: tutorial player 0 gets the saved own appearance; an empty user ID only
	/// logs a warning and never calls back; a cached PlayerPrefs entry is used next; otherwise the
	/// appearance is requested from the web view.
	/// </summary>
	public static void getAppearanceByPlayerNumber(int playerNumber, Boo.Lang.ICallable callback, object context) {
		if (!replayManager) {
			replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		}
		if (!config) {
			config = (Config)FindObjectOfType(typeof(Config));
		}
		string fbUserId = null;
		if (config && config.tutorial && playerNumber == 0) {
			callback.Call(new object[] { JSON.Parse(PlayerPrefs.GetString("myMoonsterAppearance")) });
		} else {
			fbUserId = replayManager.getFbUserIdByPlayerNumber(playerNumber);
			if (string.IsNullOrEmpty(fbUserId)) {
				Debug.LogWarning("getAppearanceByPlayerNumber with fbUserId = " + fbUserId + ", ignoring");
			} else if (PlayerPrefs.HasKey("appearanceForUser" + fbUserId)) {
				callback.Call(new object[] { JSON.Parse(PlayerPrefs.GetString("appearanceForUser" + fbUserId)) });
			} else {
				// received makes the callback fire at most once, even if the reply event arrives
				// again; a null context suppresses it.
				bool received = false;
				EventManager.subscribe("appearanceForUser" + fbUserId, EventCallback.From<JSONNode>(messageObject => {
					Debug.Log("got appearanceForUser" + fbUserId + " from JS, messageObject = " + messageObject.ToString());
					if (!received && context != null) {
						received = true;
						string textureName = messageObject["data"]["textureName"];
						// An egg appearance is not cached, so later calls ask the web view again.
						if (textureName != "egg") {
							PlayerPrefs.SetString("appearanceForUser" + fbUserId, messageObject["data"].ToString());
						}
						callback.Call(new object[] { messageObject["data"] });
					}
				}), context);
				JSONClass request = new JSONClass();
				request["what"] = "moonsterAppearancePlease";
				request["data"]["fbUserId"] = fbUserId;
				WebViewObject.send(request);
			}
		}
	}

	/// <summary>
	/// The previous substitution is undone before the new color goes in, so the conflict check
	/// starts from the colors the user actually picked.
	/// </summary>
	public void onBodyColorSelected(ColorBarItem item) {
		clearConflictFix();
		moonster.primaryBodyColor = item.color;
		moonster.secondaryBodyColor = item.colorVariant;
		fixColorConflicts();
		moonster.updateColors();
	}

	public void onTextureColorSelected(ColorBarItem item) {
		clearConflictFix();
		moonster.primaryTextureColor = item.color;
		moonster.secondaryTextureColor = item.colorVariant;
		fixColorConflicts();
		moonster.updateColors();
	}

	/// <summary>
	/// For example, if primary body and primary texture are both the same red, the texture primary
	/// becomes the secondary body color and red is saved for clearConflictFix to restore.
	/// </summary>
	public void fixColorConflicts() {
		if (moonster.primaryBodyColor.Equals(moonster.primaryTextureColor)) {
			conflictingColor = moonster.primaryTextureColor;
			moonster.primaryTextureColor = moonster.secondaryBodyColor;
		}
	}

	public void clearConflictFix() {
		if (!conflictingColor.Equals(nullColor)) {
			moonster.primaryTextureColor = conflictingColor;
			conflictingColor = nullColor;
		}
	}

	public void onTextureSelected(TextureBarItem item) {
		moonster.textureName = item.texture.GetCurrentSpriteDef().name;
		moonster.updateTexture();
	}

	/// <summary>
	/// Saves the appearance, copies Player1's saved appearance to the rival key for two specific
	/// body colors, and sends the appearance to the web view.
	/// </summary>
	public void onCustomizeDone() {
		if (!config) {
			config = (Config)FindObjectOfType(typeof(Config));
		}
		JSONClass eventData = JSON.Parse("{\"timer\":\"customize\", \"sendToMixpanel\": true}").AsObject;
		eventData["primaryTextureColor"] = new JSONData(moonster.primaryTextureColor);
		eventData["textureName"] = new JSONData(moonster.textureName);
		eventData["secondaryTextureColor"] = new JSONData(moonster.secondaryTextureColor);
		AnalyticsWrapper.sendEvent("customization:done", eventData);
		spinner.gameObject.SetActive(true);
		Debug.Log("Selected appearance is: " + moonster.stringify());
		PlayerPrefs.SetString("myMoonsterAppearance", moonster.stringify());
		if (moonster.primaryBodyColor.Equals(new Color32(255, 200, 0, 255)) || moonster.primaryBodyColor.Equals(new Color32(255, 153, 0, 255))) {
			PlayerPrefs.SetString("appearanceForUserrival", PlayerPrefs.GetString("appearanceForUserPlayer1"));
		}
		PlayerPrefs.Save();
		Debug.Log("myMoonsterAppearance has been set to " + PlayerPrefs.GetString("myMoonsterAppearance"));
		((FlowManager)FindObjectOfType(typeof(FlowManager))).sendAppearanceToJS();
		// Skipping sets the tutorial level past the last one and loads FirstFacebookConnect;
		// otherwise the tutorial restarts at level 0 in the preTurn phase and Comparison loads.
		if (config.skipTutorial) {
			PlayerPrefs.SetInt("current_tutorial_level", config.last_tutorial_level + 1);
			PlayerPrefs.Save();
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("FirstFacebookConnect"));
		} else {
			PlayerPrefs.SetInt("current_tutorial_level", 0);
			PlayerPrefs.SetString("tutorialPhase", "preTurn");
			PlayerPrefs.Save();
			config.tutorial = true;
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
		}
	}
}
