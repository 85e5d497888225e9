/*
 * Base class for sprites that need resizing and touch tests. visibleSize reads and writes the size
 * of a tk2dSprite through its scale, or of a sliced or tiled sprite through its dimensions, and
 * throws for any other type. The stretch methods build on it to fill the camera's target
 * resolution. The touch helpers turn the mouse position into world or screen measures and compare
 * them with the object's renderer bounds.
 */
using System;
using UnityEngine;

public abstract class FenralinInteractiveObject: MonoBehaviour {
	float screenWidth;
	float screenHeight;
	public Vector3 visibleSize {
		get {
			if(this is tk2dSprite){
				var that = this as tk2dSprite;
				return new Vector3 (that.scale.x, that.scale.y, that.scale.z);
			}
			else if (this is tk2dSlicedSprite) {
				var that = this as tk2dSlicedSprite;
				// Sliced and tiled sprites are sized in two dimensions, so z reads as 0 and is
				// ignored when set.
				return new Vector3 (that.dimensions.x, that.dimensions.y, 0);
			}
			else if (this is tk2dTiledSprite) {
				var that = this as tk2dTiledSprite;
				return new Vector3 (that.dimensions.x, that.dimensions.y, 0);
			} else {
				Debug.Log ("Tried to get visibleSize of unsupported object type");
				throw new Exception("Tried to get visibleSize of unsupported object type");
			}
		}
		set {
			if(this is tk2dSprite){
				var that = this as tk2dSprite; 
				that.scale = value; 
			}
			else if (this is tk2dSlicedSprite) {
				var that = this as tk2dSlicedSprite;
				that.dimensions = new Vector2 (value.x, value.y); 
			}
			else if (this is tk2dTiledSprite) {
				var that = this as tk2dTiledSprite; 
				that.dimensions = new Vector2 (value.x, value.y); 
			} else {
				Debug.Log ("Tried to get visibleSize of unsupported object type");
				throw new Exception("Tried to set visibleSize of unsupported object type");
			}
		}
	}
	public float TouchTolerance = 80;
	public void stretchToFullScreenWidth(float margins){
		// The tk2dCamera target resolution is read once, on the first call while the cached width
		// is still 0, and both sizes are cached together. For a width of 1024 and margins of 40,
		// the new width is 984.
		if (screenWidth == 0){
			var cam  = Camera.main.GetComponent<tk2dCamera>();
			screenWidth = cam.TargetResolution.x;
			screenHeight = cam.TargetResolution.y;
		}
		var newW = screenWidth - margins;
		visibleSize = new Vector3(newW, visibleSize.y, visibleSize.z);
	}
	public void stretchToFullScreenWidth(){
		stretchToFullScreenWidth (0);
	}
	public void stretchToFullScreenHeight(float margins){
		if (screenHeight == 0){
			var cam  = Camera.main.GetComponent<tk2dCamera>();
			screenWidth = cam.TargetResolution.x;
			screenHeight = cam.TargetResolution.y;
		}
		var newH = screenHeight - margins;
		visibleSize = new Vector3(visibleSize.x, newH, visibleSize.z);
	}
	public void stretchToFullScreenHeight(){
		stretchToFullScreenHeight (0);
	}
	public void stretchToFullScreen(Vector2 margins){
		stretchToFullScreenWidth (margins.x);
		stretchToFullScreenHeight (margins.y);
	}
	
	public void stretchToFullScreen(){
		stretchToFullScreenWidth ();
		stretchToFullScreenHeight ();
	}
	
	public float getTouchTolerance(){
		float touchToleranceLeft = Camera.main.ScreenToWorldPoint (new Vector2(0, 0)).x; 
		// Camera.rect.width is the normalised viewport width, 1 for a full-screen camera, so this
		// spans one screen pixel in world units. TouchTolerance then counts pixels, 80 by default.
		float touchToleranceRight = Camera.main.ScreenToWorldPoint (new Vector2(Camera.main.rect.width, 0)).x;
		return (touchToleranceRight - touchToleranceLeft) * TouchTolerance;
	}
	
	
	public bool IsTouching()
	{
		var isTouching = false;
		var localTouchTolerance = getTouchTolerance();
		
		float objectWidth = renderer.bounds.size.x;
		
		// The touch counts when its distance from the object's position is under half the rendered
		// width plus the tolerance, so the test is circular and ignores the object's height.
		if (GetDistanceFromTouch() < (objectWidth/2) + localTouchTolerance)
		{
			isTouching = true;
		}
		
		return isTouching;
	}
	
	public float GetDistanceFromTouch()
	{
		// The touch point has z 0, so an object with nonzero z reads as farther away.
		return Vector3.Distance(GetTouchPoint(),transform.position);
	}
	
	//gets the screenbounds of the gameObject that this is attached too
	public Rect BoundsToScreenRect()
	{
		// Get mesh origin and farthest extent (this works best with simple convex meshes)
		Bounds b = renderer.bounds;
		Vector3 origin = Camera.main.WorldToScreenPoint(new Vector3(b.min.x, b.min.y,0));
		Vector3 extent = Camera.main.WorldToScreenPoint(new Vector3(b.max.x, b.max.y,0));
		
		// Screen points have y pointing up, so the top is measured down from Screen.height, giving
		// a rectangle whose origin is at the top left, as GUI code expects.
		return new Rect(origin.x, Screen.height - extent.y, extent.x - origin.x, extent.y - origin.y);
	}
	
	public float GetTouchDistanceFromScreenEdge()
	{
		float dL =  Input.mousePosition.x; //distance to left of screen
		float dB =  Input.mousePosition.y - 10; //distance to bottom of screen
		float dR =  Screen.width - Input.mousePosition.x; //distance to right of screen
		float dT =  Screen.height + 6 - Input.mousePosition.y; //distance to top of screen

		// Returns the smallest of the four, with the bottom and top distances shifted by fixed
		// pixel amounts. With an 800 by 600 screen and the mouse at (100, 50), the distances are
		// left 100, bottom 40, right 700 and top 556, so the result is 40.
		return Mathf.Min(new float[]{dL,dR,dT,dB});
	}
	public Vector3 GetTouchPoint()
	{
		Vector3 v3 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		v3.z = 0f;
		return v3;
	}
}
