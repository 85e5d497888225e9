/*
 * Turns a sprite into a trigger pad that snaps a Moonster onto itself and launches it along the
 * pad's facing, at a speed set by the sprite's width.
 */
using UnityEngine;

[System.Serializable]
public class SlideBoost : MonoBehaviour
{
		public float velocityCoefficient;
		public bool isTrampoline = false;
		public AudioClip slideSound;
		private tk2dSprite sprite;
		private BoxCollider boxCollider;
		// Use this for initialization
		
		public virtual void Awake ()
		{
				
				sprite = GetComponent (typeof(tk2dSprite)) as tk2dSprite;
				
				boxCollider = this.gameObject.AddComponent (typeof(BoxCollider)) as BoxCollider;
				
				boxCollider.isTrigger = true;
				
				boxCollider.center = Vector3.zero;
				
				// The trigger size is the sprite's visible size multiplied by a fixed 44.
				boxCollider.size = sprite.visibleSize * 44f;			
		}
		
		public virtual float getVelocityFromSprite ()
		{
				// Example: a visible width of 2 and a coefficient of 5 give 2 * 5 * 3 = 30.
				return sprite.visibleSize.x * velocityCoefficient * 3f;
		}
		
		public virtual void OnTriggerEnter (Collider other)
		{
				Moonster player = other.GetComponent (typeof(Moonster)) as Moonster;
				
				// A player that is already mid-jump passes over the pad unchanged.
				if (!player || player.inJump) {
						return;
				}
				
				player.transform.position = this.transform.position;
				player.transform.rotation = this.transform.rotation;
				player.rigidbody.velocity = Vector3.zero;
				
				// Taking local right of the snapped rotation makes the launch follow the pad's
				// orientation.
				Vector3 direction = player.transform.rotation * Vector3.right;
			
				player.rigidbody.velocity = direction * getVelocityFromSprite();
				
				AudioSource.PlayClipAtPoint (
						player.slidingSound [Random.Range (0, player.slidingSound.Length)],
						Camera.mainCamera.transform.position);
				
				
				if (isTrampoline) {	
						player.jump ();
				}
				// The snap copied the pad's z, so the player's own depth is restored last.
				Vector3 localPosition = player.transform.localPosition;
				localPosition.z = player.normalZIndex;
				player.transform.localPosition = localPosition;
		}
}
