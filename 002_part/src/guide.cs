/*
 * Previews a shot with a physics body. updateForce is called with a force again and again. Once
 * that force has stayed within stabilityThreshold for stableDurationThreshold calls, shoot places
 * the guide at the current player's moonster, matches its rotation and launches it. A larger
 * change clears the trail and halts the guide. The flight stops after travelling more than
 * distanceThreshold or after more than collisionThreshold collisions.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public partial class Guide : MonoBehaviour
{
  public int collisionThreshold;
  public float distanceThreshold;
  public float stabilityThreshold;
  public int stableDurationThreshold;
  Moonster moonster;
  Vector3 shootForce;
  int framesStable;
  int collisionCounter;
  float distanceTraveled;
  Vector3 previousPosition;
 
	public virtual void Start () {

	}

	public virtual void Update () {
	 if (!RuntimeServices.EqualityOperator(previousPosition, null)) {
	  distanceTraveled += Vector3.Distance(previousPosition, transform.position);
	  previousPosition = transform.position;
	  if (distanceTraveled > distanceThreshold) {
 	   stop();
	  }
	 }
	}

 public virtual void OnCollisionEnter(Collision collision) {
   collisionCounter++;
   if (collisionCounter > collisionThreshold) {
    stop();
   }
 }

 public virtual void stop() {
  rigidbody.velocity = Vector3.zero;
 }

 public virtual IEnumerator clearTrail() {
  (GetComponent(typeof(TrailRenderer)) as TrailRenderer).time = 0;
  yield return null;
  (GetComponent(typeof(TrailRenderer)) as TrailRenderer).time = Mathf.Infinity;
 }

 public virtual void updateForce(Vector3 updatedForce) {
  var diff = (updatedForce-shootForce).magnitude;
  // Drift is measured against the last stored shootForce. With a threshold of 5, the fifth stable
  // call in a row shoots once, and later stable calls do not shoot again until a change resets the
  // count.
  if (diff < stabilityThreshold) framesStable++;
  else framesStable = 0;
  if (framesStable == 0) {
   StartCoroutine(clearTrail());
   rigidbody.velocity =  Vector3.zero;
  }
  if (framesStable == 0) shootForce = updatedForce;
  if (framesStable == stableDurationThreshold) {
    shootForce = updatedForce;
    shoot();
  }
 }

 public virtual void shoot() {
  if (!moonster) moonster = GameObject.FindGameObjectWithTag("CurrentPlayer").GetComponent(typeof(Moonster)) as Moonster;
  StartCoroutine(clearTrail());
  var angleZ = moonster.transform.localEulerAngles.z;
  var eulerAngles = transform.localEulerAngles;
  eulerAngles.z = angleZ;
  transform.localEulerAngles = eulerAngles;
  transform.position = moonster.transform.position;
  rigidbody.velocity = Vector3.zero;
  rigidbody.AddForce(shootForce);
  previousPosition = transform.position;
  distanceTraveled = 0;
  collisionCounter = 0;
 }
}
