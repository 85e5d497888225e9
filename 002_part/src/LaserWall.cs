/*
 * Drives a laser barrier that can blink on and off. When a Moonster enters its trigger, the
 * barrier takes gems from it, stuns it and then pushes it.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public class LaserWall : MonoBehaviour {
	public float showDuration;
	public float hideDuration;
	public bool isBlinking = false;
	public int gemDamage;
	public Vector3 boostIntensity;
	public float shockDuration;
	public AudioClip hitSound;
	
	private Transform parent;
	private tk2dBaseSprite sprite;
	private tk2dBaseSprite baseLeft;
	private tk2dBaseSprite baseRight;
	private bool isHitting=false;
	
	// Use this for initialization
	public virtual void Start () {
		parent = this.transform.parent;
		sprite = (tk2dBaseSprite)this.GetComponent(typeof(tk2dBaseSprite));
		// The parent must have children named BaseLeft and BaseRight, or Find returns null and
		// this line fails.
		baseLeft = (tk2dBaseSprite)parent.Find("BaseLeft").GetComponent(typeof(tk2dBaseSprite));
		baseRight = (tk2dBaseSprite)parent.Find("BaseRight").GetComponent(typeof(tk2dBaseSprite));
		if(isBlinking) StartCoroutine(startBlinking());
	}
	
	// Update is called once per frame
	public virtual void Update () {

	}
	
	/// <summary>
	/// The wall is toggled by switching its layer rather than deactivating it, so this object and
	/// its blink coroutine keep running.
	/// </summary>
	public virtual void show () {
		this.gameObject.layer = LayerManager.Default;
	}
	
	public virtual void hide () {
		this.gameObject.layer = LayerManager.Disabled;
	}
	
	public virtual IEnumerator startBlinking () {
		// The flag is checked only at the top of each cycle, so clearing it ends the loop after
		// the current hide and show finish.
		while(isBlinking) {
			yield return new WaitForSeconds(showDuration);
			hide();
			yield return new WaitForSeconds(hideDuration);
			show();
		}
	}
	
	public virtual IEnumerator OnTriggerEnter(Collider other) {
		Moonster moonster = (Moonster)other.GetComponent(typeof(Moonster));
		int damage = 0;
		// isHitting blocks any further hit until the whole sequence below ends, which is
		// shockDuration plus 0.5 seconds.
		if(moonster && !isHitting) {
			isHitting = true;
			
			// The loss is capped at what the Moonster carries: with quantity 3 and gemDamage 5,
			// damage is 3.
			if(moonster.quantity < gemDamage) damage = moonster.quantity;
			else damage = gemDamage;
			
			moonster.isShocked = true;
			moonster.rigidbody.velocity = Vector3.zero;
			
			if(damage > 0) {
				Mine.spawnGems(moonster.transform.position, damage);
				// The count is made negative so the event and updateQuantity both treat it as a
				// loss, 3 becoming -3.
				damage *= -1;
				EventManager.trigger("onGemCollection", new UnityScript.Lang.Array(new object[] { damage, true, false }));
				moonster.updateQuantity(damage);
			}
			
			StartCoroutine(moonster.onShock(shockDuration));
			AudioSource.PlayClipAtPoint(hitSound, Camera.mainCamera.transform.position);
			
			yield return new WaitForSeconds(shockDuration);
			// The push comes only after the shock, while velocity was zeroed at the start of the
			// hit.
			moonster.rigidbody.AddForce(boostIntensity);
			Debug.LogWarning("LASER HIT!!!");
			
			yield return new WaitForSeconds(0.5f);
			isHitting=false;
			moonster.isShocked = false;
		}
	}
	
	public virtual void Main () {}
}
