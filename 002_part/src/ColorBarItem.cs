/*
 * Represents one swatch on a color bar. Moving into the bar's center-point trigger makes the
 * swatch the current preview and selection. A click on it does the same and then runs the
 * selector's full selection.
 */
using UnityEngine;

[System.Serializable]
public partial class ColorBarItem : MonoBehaviour {
	public Color32 color;
	public tk2dBaseSprite sprite;
	public Color32 colorVariant;
	public ColorSelector colorSelector;

	void Start() {
		// Takes the ColorSelector from among the parent's descendants, so the swatch and the
		// selector have to share a parent.
		colorSelector = (ColorSelector)transform.parent.GetComponentInChildren(typeof(ColorSelector));
		sprite = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
		color = sprite.color;
		FenralinButton button = (FenralinButton)GetComponentInChildren(typeof(FenralinButton));
		// Adding the instance ID gives each swatch its own event name; textureColorBar picks the
		// prefix so body and texture bars stay apart.
		if (colorSelector.textureColorBar) {
			button.eventName = "colorTextureSelectorItemClick" + gameObject.GetInstanceID();
			EventManager.subscribe("colorTextureSelectorItemClick" + gameObject.GetInstanceID(), EventCallback.From(onColorSelectorItemClick), this);
		} else {
			button.eventName = "colorSelectorItemClick" + gameObject.GetInstanceID();
			EventManager.subscribe("colorSelectorItemClick" + gameObject.GetInstanceID(), EventCallback.From(onColorSelectorItemClick), this);
		}
	}

	/// <summary>
	/// Only the preview and the selection change here; no selection event is raised.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		if (other.gameObject.name == "ColorSelectorCenterPoint") {
			colorSelector.colorPreview.color = color;
			colorSelector.selectedColorItem = this;
		}
	}

	/// <summary>
	/// The guard skips clicks on the swatch that is already selected, so no repeat event or
	/// analytics is sent.
	/// </summary>
	public void onColorSelectorItemClick() {
		if (colorSelector.selectedColorItem != this) {
			colorSelector.colorPreview.color = color;
			colorSelector.selectedColorItem = this;
			colorSelector.onColorSelectedManually();
		}
	}
}
