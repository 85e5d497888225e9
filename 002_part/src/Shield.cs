/*
 * Follows a registered Moonster, defuses the other players' mines it touches, and moves and grows
 * while an overlay is shown. registerMoonster must run before FixedUpdate or OnTriggerEnter,
 * because both read moonster.
 */
using UnityEngine;

[System.Serializable]
public class Shield : MonoBehaviour
{
		public float homeStartMovementTime;
		public Moonster moonster;
		private tk2dBaseSprite sprite;
		private Vector3 originalScale;
		// Use this for initialization
		
		public virtual void Awake ()
		{
				
				EventManager.subscribe ("showOverlay", new Callback (onShowOverlay), this);
				EventManager.subscribe ("powerupSelectedDone", new Callback (onHideOverlay), this);
				
				sprite = GetComponent (typeof(tk2dBaseSprite)) as tk2dBaseSprite;
				
				// Stored so that onHideOverlay can restore the exact scale after onShowOverlay
				// adds 0.2 to x and y.
				originalScale = sprite.scale;
				
								
				(FindObjectOfType (typeof(Config)) as Config).applyOverrides (this);
		}
		
		public virtual void registerMoonster (Moonster target)
		{
				FollowTransform followTransform = GetComponent (typeof(FollowTransform)) as FollowTransform;
				moonster = target;
				followTransform.targetTransform = moonster.transform;
				if (moonster.isCurrentPlayer) {
			
				 // For the current player, the collider becomes a trigger that is kept in line
				 // with the player's heading in FixedUpdate.
				 collider.isTrigger = true;
						
				 (collider as MeshCollider).convex = true;

						
				} else {
						
						RevolvingPlatform platform = GetComponent (typeof(RevolvingPlatform)) as RevolvingPlatform;
						// Enabling the component runs its Start the first time, and Start begins
						// the rotation tweens.
						platform.enabled = true;
				}
		}
		
		public virtual void OnTriggerEnter (Collider other)
		{
				Mine mine = other.gameObject.GetComponent (typeof(Mine)) as Mine;
				if (mine && mine.ownerNumber != moonster.playerNumber) {
						moonster.rigidbody.velocity = 
								moonster.rigidbody.velocity * (1 - mine.slowDownPercent / 100);
						mine.diffuse ();
				}
		}
		
		public virtual void FixedUpdate ()
		{
				if (moonster.isCurrentPlayer) {
						
						// Keeps the shield turned 90 degrees less than the player's z rotation.
						float angle = moonster.transform.localEulerAngles.z - 90;
						Vector3 angles = transform.localEulerAngles;
						angles.z = angle;
						transform.localEulerAngles = angles;
				}
		}
		
		public virtual void onShowOverlay ()
		{
				Vector3 position = transform.position;
				// onHideOverlay adds these 2 units back to z.
				position.z -= 2;
				transform.position = position;
				Vector3 scale = sprite.scale;
				scale.x += 0.2f;
				scale.y += 0.2f;
				sprite.scale = scale;
				
		}
		
		public virtual void onHideOverlay ()
		{
				Vector3 position = transform.position;
				position.z += 2;
				transform.position = position;
				sprite.scale = originalScale;
		}

		/// <summary>
		/// Wraps a parameterless Action as a Boo ICallable for EventManager, ignoring any arguments
		/// and returning null.
		/// </summary>
		private class Callback : Boo.Lang.ICallable
		{
				private readonly System.Action action;

				public Callback (System.Action action)
				{
						this.action = action;
				}

				public object Call (object[] args)
				{
						action ();
						return null;
				}
		}
}
