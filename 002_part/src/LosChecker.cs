/*
 * Decides whether a Moonster can see a target in the 2D play plane. The target must first fit
 * inside the camera's view at its minimum play zoom. Then a sphere the width of the Moonster is
 * cast toward it. In tutorial mode two more casts, turned left and right by the Moonster's
 * losAperture, must also be clear. The config, camera and zoom are static and looked up on the
 * first call, then reused by every later call.
 */
using System;
using UnityEngine;

[Serializable]
public class LosChecker : MonoBehaviour {
	public static Config config;
	
	public static tk2dCamera cameraComponent = null;
	public static float minPlayZoom = 0;
	
	public static bool hasLos(Moonster moonster, GameObject target) {
		return hasLos(moonster, target, Vector2.zero);
	}
	
	public static bool hasLos(Moonster moonster, GameObject target, Vector2 offset) {
		if(!config) config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
		if(!cameraComponent) {
			cameraComponent = (tk2dCamera)Camera.mainCamera.GetComponent(typeof(tk2dCamera));
			minPlayZoom = ((ZoomAndPan)cameraComponent.GetComponent(typeof(ZoomAndPan))).minPlayZoom;
		}

		// The offset shifts the aim point in x and y, and z is zeroed so the cast stays in the
		// play plane.
		Vector3 direction = target.transform.position + (Vector3)offset - moonster.transform.position;
		direction.z = 0;

		float distance, maxHorizontalDistance, maxVerticalDistance;
		RaycastHit hit;
		Quaternion angleLeft, angleRight;
		
		// The limit is half the native resolution minus a 30-pixel margin, scaled by zoom: a width
		// of 1024 at minPlayZoom 2 gives (994)/2/2 = 248.5 units.
		maxHorizontalDistance = (cameraComponent.NativeResolution.x - 30)/2 / minPlayZoom;
		maxVerticalDistance = (cameraComponent.NativeResolution.y - 30)/2 / minPlayZoom;
		
		if(Mathf.Abs(direction.x) > maxHorizontalDistance || Mathf.Abs(direction.y) > maxVerticalDistance) {
			Debug.Log("LOS target " + target.name + target.transform.localPosition + " too far"+ ": direction = (" + direction.x + "," + direction.y + "), maxHorizontalDistance = " + maxHorizontalDistance + ", maxVerticalDistance = " + maxVerticalDistance);
			return false;
		}
		
		//Raycast to see if we hit anything interesting in our way
		distance = direction.magnitude;
		
		//fires a ray from the center
		hit = moonsterCast(moonster, direction, distance);
		//Does the 'ray' intersect with any objects excluding the player?
		if (hit.collider != null && hit.collider.gameObject != target) {
			// A hit on the target itself counts as clear sight; only a hit on something else
			// blocks it.
			Debug.Log("LOS to " + target.name + target.transform.localPosition + " hit " + hit.collider.gameObject.name + " head on");
			return false;
		}
		
		if(config && config.tutorial) {
			//fires a ray from the left of the center, just off the edge of the Moonster
			angleLeft = Quaternion.identity;
			// This is a rotation around z by losAperture degrees; its inverse below turns the same
			// amount the other way.
			angleLeft.eulerAngles = new Vector3(0,0,moonster.losAperture);
			hit = moonsterCast(moonster, angleLeft * direction, distance);
			if (hit.collider != null && hit.collider.gameObject != target) {
				Debug.Log("LOS to " + target.name + target.transform.localPosition + " hit " + hit.collider.gameObject.name + " on left");
				return false;
			}
			
			//fires a ray from the right of the center, just off the edge of the Moonster
			angleRight = Quaternion.Inverse(angleLeft);
			hit = moonsterCast(moonster, angleRight * direction, distance);
			if (hit.collider != null && hit.collider.gameObject != target) {
				Debug.Log("LOS to " + target.name + target.transform.localPosition + " hit " + hit.collider.gameObject.name + " on right");
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Sweeps a sphere from the Moonster's center along direction for distance and returns the
	/// first hit, whose collider stays null when nothing is hit.
	/// </summary>
	public static RaycastHit moonsterCast (Moonster moonster, Vector3 direction, float distance) {
		
		tk2dSprite sprite = (tk2dSprite)moonster.GetComponent(typeof(tk2dSprite));
		// The radius is half the sprite's width, so the sweep is as wide as the Moonster.
		float radius = sprite.GetBounds().extents.x;
		
		// Only layers that can collide with this player's Moonster are tested.
		int layerMask = LayerManager.collisionMaskForPlayer(moonster.playerNumber);
		RaycastHit hit = new RaycastHit();
		
		//fires a ray from the center
		Physics.SphereCast(moonster.transform.position, radius, direction, out hit, distance, layerMask);
		
		// The debug ray stays drawn for 30 seconds: red up to the hit point, or black at full
		// length when nothing was hit.
		if(hit.collider != null)
			Debug.DrawRay ( moonster.transform.position, direction.normalized * hit.distance, Color.red, 30, false);
		else
			Debug.DrawRay ( moonster.transform.position, direction.normalized * distance, Color.black, 30, false);
		
		return hit;
	}
	
	public virtual void Main () {}
}
