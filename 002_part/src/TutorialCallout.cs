using UnityEngine;
/// <summary>
/// Tutorial callout is a simple game object that has a sprite and a label, that can be updated from code.
/// </summary>
[System.Serializable]
public class TutorialCallout : MonoBehaviour {
	/// <summary>
	/// The moonster. This is used to get to color, the text is set from the editor.
	/// </summary>
	public Moonster moonster;
	
	/// <summary>
	/// The tk 2 d sliced sprite. This should be a bubble that wrap around the text perfectly.
	/// </summary>
	public tk2dSlicedSprite sprite;
	
	/// <summary>
	/// The text TK 2D mesh that will be updated from code.
	/// </summary>
	public tk2dTextMesh textHolder;
	
	public virtual void Start () {
		//Lazy get all gameObjects that might not have been assigned in the editor
		if(sprite == null) sprite = (tk2dSlicedSprite)GetComponent(typeof(tk2dSlicedSprite));
		if(textHolder == null) textHolder = (tk2dTextMesh)GetComponentInChildren(typeof(tk2dTextMesh));
		// Falls back to the tutorial's active moonster, so the scene must contain a TutorialLogic
		// whenever no moonster is assigned.
		if(moonster == null) {
			moonster = ((TutorialLogic)FindObjectOfType(typeof(TutorialLogic))).activeMoonster;
		}
		if(moonster) {
			sprite.color = moonster.appearance.primaryBodyColor;
		}
		// The callout removes itself when the overview is dismissed and doesn't outlive it.
		EventManager.subscribe("overviewDismissed", destroy, this);	
	}
	
	public virtual void Update () {
		
	}
	
	/// <summary>
	/// Updates the callout's label on the fly.
	/// </summary>
	/// <param name='text'>
	/// Text to display in the text holder.
	/// </param>
	public virtual void updateText(string text) {
		// updateText can be called before Start has run, so the text mesh is fetched here too.
		if(textHolder == null) {
			textHolder = (tk2dTextMesh)GetComponentInChildren(typeof(tk2dTextMesh));
		}
		textHolder.text = text;
		// Commit pushes the new text to the tk2d mesh.
		textHolder.Commit();
	}
	
	/// <summary>
	/// Destroy the callout from Main App, used when overview wants to hide coach immediately.
	/// </summary>
	public virtual void destroy() {
		Destroy(this.gameObject);
	}
}
