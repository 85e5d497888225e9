/*
 * Gives terrain pieces a response when a moonster hits them: a sound chosen by terrain type and
 * size, and a short tint in the moonster's colors. Wall pieces share the tint through an event
 * named after their parent, so one hit colors every piece of that wall. Islands color only
 * themselves, and crater walls only play sound. The texture and a copied overlay sprite fade to
 * the moonster's colors with HOTween, then back to the original color and white, and after that
 * the copy is destroyed. Overlay events hide decorations and darken the base sprite while a
 * powerup is being chosen, except in the tutorial.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityScript.Lang;

[System.Serializable]
public partial class Terrain : MonoBehaviour 
{
	private tk2dSprite sprite;
	private tk2dSprite texture;
	private Color textureOriginalColor;
	private Tweener textureTween;
	private bool colored;
	private float coloredTime;
	private tk2dSprite coloredAreaSprite;
	private Tweener colorTween;
	private Component[] childrens;
	private Color originalColor;
	private Config config;
		
		public AudioClip[] hitIslandSmallSound;
		public AudioClip[] hitIslandMediumSound;
		public AudioClip[] hitIslandLargeSound;
		public AudioClip[] hitCurvedWallSound;
		public AudioClip[] hitStraightWallSound;
		public AudioClip[] hitCraterWallSound;
		public float textureAnimationIn = 0.25f;
		public float textureAnimationOut = 2;
		public float colorAnimationIn = 0.25f;
		public float colorAnimationOut = 2;
		public float smallIslandMaxThreshold;
		public float mediumIslandMaxThreshold;
		public TerrainTypes terrainType;
		public WallSizes wallSize;

	public virtual void Awake ()
	{
		EventManager.subscribe("showOverlay", new System.Action(this.onShowOverlay), this);
		EventManager.subscribe("powerupSelectedDone", new System.Action(this.onHideOverlay), this);
	}

	public virtual void Start ()
	{
		// Crater walls stop here, so sprite, texture and childrens stay unset; the overlay
		// handlers check childrens for null.
		if (terrainType == TerrainTypes.CraterWall)
			return;
		sprite = (tk2dSprite)GetComponent(typeof(tk2dSprite));
		// Requires a child named Texture that carries a tk2dSprite.
		texture = (tk2dSprite)transform.FindChild("Texture").GetComponent(typeof(tk2dSprite));
		textureOriginalColor = texture.color;
		// Includes this object's own components, so the overlay handlers also switch this object's
		// own renderer.
		childrens = transform.GetComponentsInChildren(typeof(Component));
		originalColor = sprite.color;
		// Each wall piece listens on its parent's channel; islands are never subscribed.
		if (terrainType != TerrainTypes.Island)
			EventManager.subscribe("wallHit_" + transform.parent.name, new System.Action<Moonster>(this.handleColoring), this);
	}

	public virtual void OnLevelWasLoaded ()
	{
		// config is set only here, and both overlay handlers read it.
		config = ReplayManager.instance.config;
	}

	public virtual void Update ()
	{
	}

	public virtual void OnCollisionEnter (Collision collision)
	{
		Moonster moonster = null;
		// Matched by collider name, not by component type.
		if (collision.collider.name == "Moonster")
		{
			moonster = (Moonster) collision.collider.GetComponent(typeof(Moonster));
			if (terrainType == TerrainTypes.CraterWall)
			{
			}
			else if (transform.parent.name.Contains("Wall") && terrainType != TerrainTypes.Island)
			{
				
				// This piece is not colored directly: it is colored through its own subscription,
				// together with its siblings.
				EventManager.trigger("wallHit_" + transform.parent.name, new UnityScript.Lang.Array(new object[]{moonster}));
			}
			else
			{
				handleColoring(moonster);
			}
				
			// Played at the main camera's position rather than at the contact point.
			AudioSource.PlayClipAtPoint(getSoundClip(), Camera.mainCamera.transform.position);
		}	
	}

	/// <summary>
	/// Walls take the clip of their shape at the index of their wallSize; islands take the array
	/// that their size falls into by the thresholds, and a random clip from it.
	/// </summary>
	public virtual AudioClip getSoundClip ()
	{
		AudioClip[] clips;
		int index = (int)wallSize;
		if (terrainType == TerrainTypes.Island)
		{
			// The larger visible side decides, so a tall thin island is sized by its height.
			float size = Mathf.Max(sprite.visibleSize.x, sprite.visibleSize.y);
			if (size <= smallIslandMaxThreshold)
				clips = hitIslandSmallSound;
			else if (size <= mediumIslandMaxThreshold)
				clips = hitIslandMediumSound;
			else
				clips = hitIslandLargeSound;
			index = UnityEngine.Random.Range(0, clips.Length);
		}
		else if (terrainType == TerrainTypes.StraightWall)
			clips = hitStraightWallSound;
		else if (terrainType == TerrainTypes.CurvedWall)
			clips = hitCurvedWallSound;
		else
			clips = hitCraterWallSound;
		if (clips == null || clips.Length == 0)
			return null;
		// Clamped: a wall with wallSize 3 and only two clips gets clips[1]; an island's random
		// index is already below the length.
		return clips[Mathf.Min(index, clips.Length - 1)];
	}

	public virtual void handleColoring (Moonster moonster)
	{
		// A colored area always comes with an assigned colorTween, so a hit during the fade kills
		// that fade and retints the existing copy from its current color.
		if (coloredAreaSprite != null)
		{
			colorTween.Kill();
		}
		else
			createColoredArea();
		// Stops any running texture tween so the two never change the same color at once.
		if (textureTween != null)
			textureTween.Kill();
		Color targetTextureColor = moonster.appearance.primaryTextureColor;
		Color targetColoredAreaColor = moonster.appearance.primaryBodyColor;
		textureTween = HOTween.To(texture, textureAnimationIn, new TweenParms().Prop("color", targetTextureColor).OnComplete(new TweenDelegate.TweenCallback(this.onTextureAnimationComplete)));
		colorTween = HOTween.To(coloredAreaSprite, colorAnimationIn, new TweenParms().Prop("color", targetColoredAreaColor).OnComplete(new TweenDelegate.TweenCallback(this.onColoredAreaAnimationComplete)));
	}

	public virtual void onTextureAnimationComplete ()
	{
		if (texture)
			textureTween = HOTween.To(texture, textureAnimationOut, new TweenParms().Prop("color", textureOriginalColor));
	}

	public virtual void onColoredAreaAnimationComplete ()
	{
		// Fades to opaque white, then destroys the copy and nulls the field so the next hit
		// creates a new one.
		if (coloredAreaSprite)
			colorTween = HOTween.To(coloredAreaSprite, colorAnimationOut, new TweenParms().Prop("color", new Color(1, 1, 1, 1)).OnComplete(new TweenDelegate.TweenCallback(delegate() {
			if (coloredAreaSprite != null)
			{
				Destroy(coloredAreaSprite.gameObject);
				coloredAreaSprite = null;
			}
		})));
	}

	public virtual void createColoredArea ()
	{
		GameObject coloredArea = new GameObject();
		coloredArea.name = "ColoredArea";
		coloredArea.transform.parent = transform;
		// Copies this piece's current sprite from the same collection, placed on top with the same
		// position, rotation and visible size.
		coloredAreaSprite = tk2dSprite.AddComponent(coloredArea, sprite.Collection, sprite.CurrentSprite.name);
		coloredArea.transform.position = transform.position;
		coloredArea.transform.rotation = transform.rotation;
		coloredAreaSprite.visibleSize = sprite.visibleSize;
		// Removes the MeshCollider the copied sprite may carry, so that only the original piece
		// collides.
		Destroy(coloredArea.GetComponent(typeof(MeshCollider)));
	}

	public virtual void onShowOverlay ()
	{
		if (!config.tutorial)
		{
			if (childrens == null)
			{
				return;
			}
			foreach (Component child in childrens)
			{
				// Hides every renderer under this piece, then shows only the base sprite, black at
				// 0.3 alpha and one unit forward in z.
				child.gameObject.renderer.enabled = false;
			}
			sprite.gameObject.renderer.enabled = true;
			sprite.color = Color.black;
			var color = this.sprite.color;
			color.a = 0.3f;
			sprite.color = color;
			var v = transform.localPosition;
			
			v.z -= 1;
			transform.localPosition = v;
		}
	}

	/// <summary>
	/// Undoes onShowOverlay and must follow it once; it turns every renderer back on, including any
	/// that were off before.
	/// </summary>
	public virtual void onHideOverlay ()
	{
		if (!config.tutorial)
		{
			if (childrens == null)
			{
				return;
			}
			
			foreach (Component child in childrens)
			{
				child.gameObject.renderer.enabled = true;
			}
			sprite.color = originalColor;
			var v = transform.localPosition;
			v.z += 1;
			transform.localPosition = v;
		}
	}

	public virtual void Main ()
	{
	}
}
