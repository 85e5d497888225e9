/*
 * Flickers a particle system's start color every frame. Each frame it takes a random shade between
 * the bright and dark primary colors and another between the bright and dark secondary colors,
 * then uses one of the two at random.
 */
using System;
using UnityEngine;

[Serializable]
public class HitArea : MonoBehaviour {
	public Color primaryColorBright;
	public Color primaryColorDark;
	public Color secondaryColorBright;
	public Color secondaryColorDark;
	
	private ParticleSystem particles;
	private Color particleColor;
	
	public virtual void Start () {
		particles = (ParticleSystem)this.GetComponent(typeof(ParticleSystem));

	}
	
	public virtual void Update () {
		Color primaryColor = Color.Lerp(primaryColorBright,primaryColorDark,UnityEngine.Random.value);
		Color secondaryColor = Color.Lerp(secondaryColorBright,secondaryColorDark,UnityEngine.Random.value);
		// The integer Range excludes its upper bound, so index is 0 or 1 and exactly one branch
		// runs.
		int index = UnityEngine.Random.Range(0,2);
		if(index == 0) particles.startColor = primaryColor;
		if(index == 1) particles.startColor = secondaryColor;
	}
	
	public virtual void Main () {}
}
