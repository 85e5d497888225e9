// Stand-in for 2D Toolkit's tk2dCamera, the pixel-perfect camera (one world unit is one screen
// pixel at zoom 1), and tk2dCameraAnchor, which pins its object to a point of a camera's view.
// Nothing is drawn and the anchor does not move anything: it holds what it is given.
using System;
using UnityEngine;

public class tk2dCamera : MonoBehaviour {
	/// <summary>The resolution the game was laid out for.</summary>
	public int nativeResolutionWidth = 768;
	public int nativeResolutionHeight = 1024;
	/// <summary>The clipped part of the view, in pixels: x, y, width, height.</summary>
	public Vector4 viewportRegion = new Vector4(0, 0, 768, 1024);
	[SerializeField] float zoomFactor = 1;

	public Vector2 NativeResolution { get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); } }
	/// <summary>The resolution drawn at: the screen's.</summary>
	public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }

	/// <summary>
	/// How much bigger than pixel size the world is shown. Setting it sets the orthographic size
	/// of a Camera on the same object, so its screen-to-world mapping zooms with it.
	/// </summary>
	public float ZoomFactor {
		get { return zoomFactor; }
		set {
			zoomFactor = value;
			Camera cam = GetComponent<Camera>();
			if (cam != null && value != 0) cam.orthographicSize = Screen.height / 2f / value;
		}
	}

	/// <summary>The part of the world in view, in world units around the camera's position.</summary>
	public Rect ScreenExtents {
		get {
			float w = Screen.width / zoomFactor, h = Screen.height / zoomFactor;
			Vector3 p = transform.position;
			return new Rect(p.x - w / 2, p.y - h / 2, w, h);
		}
	}
}

public class tk2dCameraAnchor : MonoBehaviour {
	public tk2dBaseSprite.Anchor AnchorPoint = tk2dBaseSprite.Anchor.UpperLeft;
	public Camera AnchorCamera;
}
