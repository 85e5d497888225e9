/*
 * Extends ButtonExtension for the randomize button: it logs a click event to analytics and tints
 * its background while pressed.
 */
using UnityEngine;
using System;

[System.Serializable]
public partial class RandomizeButton : ButtonExtension {
	private tk2dSprite buttonBackground;

	public override void onAwake() {
		buttonBackground = (tk2dSprite)transform.Find("RandomizeButtonGraphic").GetComponent(typeof(tk2dSprite));
	}

	public override void onClick() {
		AnalyticsWrapper.sendEvent("customization:action:randomize");
	}

	/// <summary>
	/// Press tints the background, and release restores plain white.
	/// </summary>
	public override void onDown() {
		buttonBackground.color = new Color32(13, 186, 169, 255);
	}

	public override void onUp() {
		buttonBackground.color = new Color32(255, 255, 255, 255);
	}
}
