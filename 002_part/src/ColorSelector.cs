/*
 * Tracks the selected swatch on a color bar and moves its marker onto it. It raises
 * bodyColorSelected or textureColorSelected, depending on textureColorBar, with the chosen
 * ColorBarItem. Selections come from a drag release, a swatch click or the randomizeMoonster
 * event. Only the first two send analytics.
 */
using UnityEngine;
using System;

[System.Serializable]
public partial class ColorSelector : MonoBehaviour {
	public tk2dSprite colorPreview;
	public tk2dUIItem uiItem;
	public ColorBarItem selectedColorItem;
	public Color32 selectedColor;
	public bool textureColorBar = false;
	
	private Component[] colorItems;

	public AudioClip colorChangedSound;

	void Start() {
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		// On release, both handlers run: the selection is applied and the sound plays.
		uiItem.OnRelease += onColorSelectedManually;
		uiItem.OnRelease += playSelectionSound;
		colorPreview = (tk2dSprite)transform.Find("ColorSelectorPreview").GetComponent(typeof(tk2dSprite));
		colorItems = transform.parent.GetComponentsInChildren(typeof(ColorBarItem));
		EventManager.subscribe("randomizeMoonster", EventCallback.From(onRandomizeColor), this);
	}

	public void onColorSelectedManually() {
		onColorSelected(true);
	}

	public void onColorSelected() {
		onColorSelected(false);
	}

	/// <summary>
	/// The marker's x is the swatch's x plus half its visible width. For example, a swatch at x = 2
	/// with a width of 1 puts the marker at 2.5.
	/// </summary>
	public void onColorSelected(bool manually) {
		string colorType = null;
		// Assumes every bar item's sprite is a FenralinInteractiveObject; the cast throws
		// otherwise.
		float positionX = selectedColorItem.transform.position.x + ((FenralinInteractiveObject)selectedColorItem.sprite).visibleSize.x / 2;
		Vector3 position = transform.position;
		position.x = positionX;
		transform.position = position;
		colorPreview.color = selectedColorItem.sprite.color;
		if (textureColorBar) {
			EventManager.trigger("textureColorSelected", new UnityScript.Lang.Array(new object[] { selectedColorItem }));
			colorType = "textureColor";
		} else {
			EventManager.trigger("bodyColorSelected", new UnityScript.Lang.Array(new object[] { selectedColorItem }));
			colorType = "bodyColor";
		}
		// Only user-driven selections are reported, so a randomized pick adds no analytics event.
		if (manually) {
			AnalyticsWrapper.sendEvent("customization:action:" + colorType + ":" + selectedColorItem.color);
		}
	}

	public void playSelectionSound() {
		Debug.Log("Play sound!");
		AudioSource.PlayClipAtPoint(colorChangedSound, Camera.main.transform.position);
	}

	public void onRandomizeColor() {
		// The integer overload of Random.Range excludes its maximum, so the index runs from 0 to
		// Length - 1; the array needs at least one item.
		selectedColorItem = (ColorBarItem)colorItems[UnityEngine.Random.Range(0, colorItems.Length)];
		onColorSelected();
	}
}
