/*
 * Represents one texture choice on the texture bar. It selects itself either when it enters the
 * bar's center-point trigger or when it is clicked. A click also runs the selector's full
 * selection.
 */
using UnityEngine;

[System.Serializable]
public partial class TextureBarItem : MonoBehaviour {
	public tk2dBaseSprite sprite;
	public tk2dBaseSprite texture;
	
	private TextureSelector textureSelector;

	void Start() {
		GameObject moonsterObject = transform.Find("TextureSelectorMoonster").gameObject;
		sprite = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
		texture = (tk2dBaseSprite)moonsterObject.transform.Find("Texture").GetComponent(typeof(tk2dBaseSprite));
		textureSelector = (TextureSelector)FindObjectOfType(typeof(TextureSelector));
		((FenralinButton)GetComponent(typeof(FenralinButton))).eventName = "textureSelectorItemClick" + texture.spriteId;
		EventManager.subscribe("textureSelectorItemClick" + texture.spriteId, EventCallback.From(onTextureSelectorItemClick), this);
	}

	/// <summary>
	/// This only records the selection; the marker does not move and no event is raised.
	/// </summary>
	void OnTriggerEnter(Collider other) {
		if (other.gameObject.name == "TextureSelectorCenterPoint") {
			textureSelector.selectedTextureItem = this;
		}
	}

	/// <summary>
	/// Clicking the item that is already selected does nothing.
	/// </summary>
	public void onTextureSelectorItemClick() {
		if (textureSelector.selectedTextureItem != this) {
			textureSelector.selectedTextureItem = this;
			textureSelector.onTextureSelectedManually();
		}
	}
}
