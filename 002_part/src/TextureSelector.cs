/*
 * Tracks the selected texture item and moves its marker to that item's x position. It raises
 * textureSelected with the item, which CustomizationLogic applies to the moonster. Selections come
 * from a drag release, an item click or randomizeMoonster. Only the first two send analytics with
 * the texture's sprite name.
 */
using UnityEngine;

[System.Serializable]
public partial class TextureSelector : MonoBehaviour {
	public tk2dUIItem uiItem;
	public TextureBarItem selectedTextureItem;
	public AudioClip textureChangedSound;
	
	private Component[] textureItems;

	void Start() {
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		uiItem.OnRelease += onTextureSelectedManually;
		uiItem.OnRelease += playSelectionSound;
		textureItems = transform.parent.GetComponentsInChildren(typeof(TextureBarItem));
		EventManager.subscribe("randomizeMoonster", EventCallback.From(onRandomizeTexture), this);
	}

	public void onTextureSelectedManually() {
		onTextureSelected(true);
	}

	public void onTextureSelected() {
		onTextureSelected(false);
	}

	/// <summary>
	/// Unlike ColorSelector, the marker goes to the item's own x with no half-width offset.
	/// </summary>
	public void onTextureSelected(bool manually) {
		float positionX = selectedTextureItem.transform.position.x;
		Vector3 position = transform.position;
		position.x = positionX;
		transform.position = position;
		EventManager.trigger("textureSelected", new UnityScript.Lang.Array(new object[] { selectedTextureItem }));
		if (manually) {
			AnalyticsWrapper.sendEvent("customization:action:textureType:" + selectedTextureItem.texture.GetCurrentSpriteDef().name);
		}
	}

	public void playSelectionSound() {
		Debug.Log("Play sound!");
		AudioSource.PlayClipAtPoint(textureChangedSound, Camera.main.transform.position);
	}

	public void onRandomizeTexture() {
		// Random.Range with ints excludes the maximum, so any item may be picked; the list needs
		// at least one item.
		selectedTextureItem = (TextureBarItem)textureItems[Random.Range(0, textureItems.Length)];
		onTextureSelected();
	}
}
