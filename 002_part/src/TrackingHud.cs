/*
 * Each physics step, moves this object to follow a tracked GameObject and rescales its sprite,
 * text or transform by the camera zoom, so that offsets and sizes set in screen terms stay
 * constant on screen. Other code sets the target through setTrackedObject and may tween
 * initialSize, for example PullIndicator, and the change is picked up on the next step.
 */
using UnityEngine;

[System.Serializable]
public class TrackingHud : MonoBehaviour
{
	public Vector3 screenOffset;
	public Vector2 worldOffset;
	public Vector3 initialSize;
	public GameObject _trackedObject;
	public bool scaleTransform;
	public bool keepUpright = true;
	
	private Config config;
	private tk2dBaseSprite sprite;
	private tk2dTextMesh label;
	private KeepInViewport keepInViewport;
	private tk2dCamera cameraComponent;

	// Use this for initialization
	public virtual void Start ()
	{
		config = (Config)GameObject.FindObjectOfType(typeof(Config));
		sprite = (tk2dSprite)GetComponent(typeof(tk2dSprite));
		
		// A sliced sprite is used when there is no plain one.
		if (!sprite) sprite = (tk2dSlicedSprite)GetComponent(typeof(tk2dSlicedSprite));
		
		label = (tk2dTextMesh)GetComponent(typeof(tk2dTextMesh));
		keepInViewport = (KeepInViewport)GetComponent(typeof(KeepInViewport));
		
		cameraComponent = (tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera));
	}

	public virtual void setTrackedObject (GameObject trackedObject)
	{
		_trackedObject = trackedObject;
	}

	public virtual void FixedUpdate ()
	{
		updatePositionAndSize();
	}

	public virtual void updatePositionAndSize ()
	{
		float cameraZoomFactor;
		Vector2 offset;
		TrackingHud trackedTrackingHud;
		float targetZPos;
		Vector3 myPos;

		cameraZoomFactor = cameraComponent.ZoomFactor;
		
		if ((_trackedObject != null)) {
			// Dividing the screen offset by the zoom keeps its on-screen distance fixed:
			// screenOffset (0,40) at zoom 2 adds 20 world units to worldOffset.
			offset = worldOffset + (Vector2)(screenOffset / cameraZoomFactor);
			trackedTrackingHud = (TrackingHud)_trackedObject.gameObject.GetComponent(typeof(TrackingHud));
			
			// With keepUpright off, the offset turns with the tracked object's rotation.
			if (!keepUpright) offset = (Vector2)(_trackedObject.transform.rotation * (Vector3)offset); 
			transform.position = _trackedObject.transform.position + (Vector3)offset;
			
			// The final z is the tracked object's z plus screenOffset.z, replacing the z set just
			// above.
			targetZPos = _trackedObject.transform.position.z + screenOffset.z;
			
			myPos = transform.position;
			myPos.z = targetZPos;
			transform.position = myPos;

			if (keepInViewport != null) {
				// KeepInViewport runs after the position is set, so it can correct the result.
				keepInViewport.afterTrackingUpdate();
			}
		}

		// A zero initialSize turns off all scaling. Otherwise sizes are divided by the same zoom,
		// e.g. (2,2,1) at zoom 2 becomes (1,1,0.5).
		if (initialSize != Vector3.zero) {
			if ((sprite != null) && (sprite.Collection != null)) {
				sprite.visibleSize = initialSize / cameraZoomFactor;
			}
	
			if ((label != null)) {
				label.scale = initialSize / cameraZoomFactor;
				if (((label) && !string.IsNullOrEmpty(label.text))) label.Commit();
			}
			
			if (scaleTransform) transform.localScale = initialSize / cameraZoomFactor;
		}
	}
}
