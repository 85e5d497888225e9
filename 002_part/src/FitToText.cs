/*
 * Resizes a tk2d background so it fits text set through updateAndFit. The text wraps at maxWidth
 * minus the horizontal padding, and the height is the line count times the height of "M" plus the
 * vertical padding, at least minHeight. Start must run first to find the text mesh in the children
 * and the sprite on the same object.
 */
using UnityEngine;

[System.Serializable]
public class FitToText : MonoBehaviour {
	public int maxWidth;
	public int minHeight;
	
	public Vector2 innerPadding;
	
	private tk2dBaseSprite background;
	private tk2dTextMesh textHolder;
	
	private Vector2 charSize;
	private int numberOfCharacters;
	private int numberOfLines;
	private int lineWidth;
	
	public virtual void Start () {
		textHolder = this.GetComponentInChildren(typeof(tk2dTextMesh)) as tk2dTextMesh;
		background = this.GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
	}
	
	public virtual void Update () {
	}
	
	public virtual void getTextInfo() {
		string text = textHolder.FormatText(textHolder.text);
		// Counts lines from the '\n' breaks in the formatted text.
		numberOfLines = text.Split('\n').Length;		
		this.charSize = textHolder.GetEstimatedMeshBoundsForString("M").size;
		this.lineWidth = (int)textHolder.GetEstimatedMeshBoundsForString(textHolder.text).size.x;
	}
	
	public virtual int estimateTextHeight (string text) {
		return (int)(numberOfLines * charSize.y);
	}
	
	public virtual void updateAndFit(string text) {
		textHolder.text = text;
		textHolder.wordWrapWidth = (int)(maxWidth-innerPadding.x);
		
		// Commits the new text and wrap width before getTextInfo measures them.
		textHolder.Commit();
		getTextInfo();

		// With 3 lines, an "M" 20 high and padding y 10, this gives 70; a minHeight of 80 raises
		// it to 80.
		float fitToTextHeight = Mathf.Max(estimateTextHeight(textHolder.text) + innerPadding.y, minHeight);
		
		// A hard cast, so the background sprite must be a FenralinInteractiveObject.
		FenralinInteractiveObject backgroundObject = (FenralinInteractiveObject)background;
		Vector3 visibleSize = backgroundObject.visibleSize;
		visibleSize.y = fitToTextHeight;
		backgroundObject.visibleSize = visibleSize;
		// The value is read back before the width is set, so the height just assigned is kept.
		visibleSize = backgroundObject.visibleSize;
		visibleSize.x = maxWidth;
		backgroundObject.visibleSize = visibleSize;
		
		textHolder.wordWrapWidth = (int)(maxWidth-innerPadding.x);
		
		// A single line is moved to local y 20.
		if(numberOfLines == 1) {
			Vector3 localPosition = textHolder.transform.localPosition;
			localPosition.y = 20;
			textHolder.transform.localPosition = localPosition;
		}
		
		textHolder.Commit();
	}
}
