/*
 * Runs a short-lived confetti piece. Awake fetches the sprite that Start uses. Start spins the
 * piece one full turn over 5 seconds, fades its alpha to zero, and destroys the object after
 * lifeTimeDuration.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using System.Collections;

[Serializable]
public class Konfeti : MonoBehaviour {
	public int spawnDistanceMin;
	public int spawnDistanceMax;
	public float lifeTimeDuration;
	
	public tk2dBaseSprite sprite;
	
	public virtual void Awake () {
		sprite = (tk2dBaseSprite)this.GetComponent(typeof(tk2dBaseSprite));
	}

	public virtual IEnumerator Start () {
		Color color = sprite.color;
		color.a = 0;
		
		HOTween.To(
			transform,
			5,
			new TweenParms().Prop("localEulerAngles", new Vector3(0, 0, 360)).Ease(EaseType.EaseOutCubic)
		);
		
		// Only the alpha of the copied color changes, so the fade starts at 0.2 seconds and ends
		// at 0.4.
		HOTween.To(
			sprite,
			0.2f,
			new TweenParms().Prop("color", color).Delay(0.2f).Ease(EaseType.EaseOutCubic)
		);
		
		yield return new WaitForSeconds(lifeTimeDuration);
		Destroy(this.gameObject);
	}
	
	public virtual void Update () {
		
	}
	
	public virtual void Main () {}
}
