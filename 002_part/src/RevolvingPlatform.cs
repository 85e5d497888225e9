/*
 * Rotates this object about z with HOTween, either swinging back and forth by rotationAngle or
 * spinning without end. In swing mode, startMovment and returnMovment each start the other's tween
 * when they finish, so the single call from Start keeps the cycle going.
 */
using UnityEngine;
using Holoville.HOTween.Core;
using Holoville.HOTween;

[System.Serializable]
public class RevolvingPlatform : MonoBehaviour
{
		public float startMovmentTime = 0;
		public EaseType startMovmentEasing;
		public float startMovmentDelay = 0;
		public float returnMovmentTime = 0;
		public EaseType returnMovmentEasing;
		public float returnMovmentDelay = 0;
		public int rotationAngle;
		public bool backAndForth = true;
		private Tweener activeTween;
		private float previousAngle;
		private float distanceTraveled;
		
		// Use this for initialization
		public virtual void Start ()
		{
				previousAngle = transform.localEulerAngles.z;
				startMovment ();
				
		}
	
		// Update is called once per frame
		public virtual void Update ()
		{
				previousAngle = transform.localEulerAngles.z;
		}
		
		public virtual void startMovment ()
		{
				float loopCount = Mathf.Infinity;
				Vector3 targetRotation = transform.localEulerAngles;
				// Example: z at 30 with a rotationAngle of 45 swings to -15, then returnMovment
				// adds 45 back to the angle it reads at that moment.
				targetRotation.z = targetRotation.z - rotationAngle;
				if (backAndForth) {
						HOTween.To (transform, startMovmentTime, new TweenParms ().Prop ("localEulerAngles", targetRotation).Delay (startMovmentDelay).Ease

						(startMovmentEasing).OnComplete (returnMovment));
				} else {
						// Each loop of spin mode turns by rotationAngle plus a full turn, and
						// incremental loops keep adding that step.
						targetRotation.z = targetRotation.z - 360;
						HOTween.To (transform, startMovmentTime, new TweenParms ().Prop ("localEulerAngles", targetRotation).Delay (startMovmentDelay).Ease (startMovmentEasing).Loops ((int)loopCount, LoopType.Incremental));
				}
		}
		
		public virtual void returnMovment ()
		{
				Vector3 targetRotation = transform.localEulerAngles;
				targetRotation.z = targetRotation.z + rotationAngle;
				HOTween.To (transform, returnMovmentTime, new TweenParms ().Prop ("localEulerAngles", targetRotation).Delay (returnMovmentDelay).Ease(returnMovmentEasing).OnComplete (startMovment));
		}
		
		
}
