/*
 * While a collider whose object is named "UIMoonster" stays in contact, the icon's z rotation
 * grows by 4 degrees on each reported contact step, so the icon turns as the moonster rolls past.
 */
using UnityEngine;
using SimpleJSON;

[System.Serializable]
public class levelUpIcon : MonoBehaviour {
	public virtual void Start(){
	}
	
	public virtual void Update(){
	}
	
	public virtual void OnCollisionStay(Collision collision){
		if(collision.collider.gameObject.name == "UIMoonster")
		{
			float newZ = transform.localEulerAngles.z+4;
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, newZ);
		}
	}
}
