/*
 * Gives a sprite a half-transparent black copy of itself in a child named shadow, creating the
 * child if it is missing, and keeps that copy at a fixed world-space offset.
 */
using UnityEngine;

[System.Serializable]
public class Shadow : MonoBehaviour
{
	public Vector3 shadowOffset = new Vector3(10, -10, .01f);

	private tk2dBaseSprite sprite;
	private Transform shadow;
	private tk2dBaseSprite shadowSprite;

	public virtual void Start() {
		sprite = GetComponent(typeof(tk2dSprite)) as tk2dBaseSprite;
		if(!sprite)
			sprite = GetComponent(typeof(tk2dSlicedSprite)) as tk2dBaseSprite;
		
		shadow = transform.FindChild("shadow");
		if(!shadow) {
			shadow = new GameObject("shadow").transform;
			shadow.parent = transform;
			shadow.localRotation = Quaternion.identity;
			shadow.gameObject.AddComponent(typeof(tk2dSprite));
		}
		
		shadowSprite = shadow.gameObject.GetComponent(typeof(tk2dSprite)) as tk2dBaseSprite;
		if(!shadowSprite)
			shadowSprite = shadow.gameObject.GetComponent(typeof(tk2dSlicedSprite)) as tk2dBaseSprite;
		
		shadowSprite.SetSprite(sprite.Collection, sprite.spriteId);
		shadowSprite.color = Color.black;
		Color c = shadowSprite.color;
		c.a = .5f;
		shadowSprite.color = c;
	}

	public virtual void Update() {
		// The inverse rotation cancels the parent's turn: with the parent turned 90 degrees, the
		// shadow still lands 10 right and 10 down in world space, ignoring scale. The size is
		// copied every frame so the shadow follows a resized sprite.
		shadow.localPosition = Quaternion.Inverse(transform.rotation) * shadowOffset;
		shadowSprite.visibleSize = sprite.visibleSize;
	}
}
