// Stand-in for 2D Toolkit's sprites: tk2dBaseSprite, tk2dSprite, tk2dSlicedSprite and
// tk2dTiledSprite. Nothing is drawn. A sprite carries a MeshRenderer, added in Awake if the
// object has none, whose size follows the sprite's visible size so renderer.bounds is meaningful:
// a tk2dSprite is one unit at scale 1, so its size is its scale; a sliced or tiled sprite is its
// dimensions times its scale, with z 1.
using System;
using UnityEngine;

public class tk2dBaseSprite : FenralinInteractiveObject {
	public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

	public Color color = Color.white;
	/// <summary>Sprite collections are shared art: every sprite starts on one shared collection.</summary>
	public tk2dSpriteCollectionData Collection = tk2dSpriteCollectionData.shared;
	/// <summary>Index of the current sprite in Collection.spriteDefinitions.</summary>
	public int spriteId;
	[SerializeField] Vector3 meshScale = Vector3.one;

	public Vector3 scale {
		get { return meshScale; }
		set { meshScale = value; updateRenderer(); }
	}

	/// <summary>The drawn mesh's size before the transform.</summary>
	protected virtual Vector3 meshSize { get { return meshScale; } }

	protected void updateRenderer() {
		if (gameObject == null) return;
		Renderer r = GetComponent<Renderer>();
		if (r != null) r.size = meshSize;
	}

	void Awake() {
		if (GetComponent<Renderer>() == null) gameObject.AddComponent<MeshRenderer>();
		updateRenderer();
	}

	/// <summary>
	/// Shows the named sprite of the collection. There is no art to look names up in, so every
	/// name is found: one the collection does not have yet is added to it, and this returns true.
	/// </summary>
	public bool SetSprite(string name) {
		spriteId = Collection.GetSpriteIdByName(name);
		return true;
	}
	public void SetSprite(int id) { spriteId = id; }
	public bool SetSprite(tk2dSpriteCollectionData collection, string name) {
		Collection = collection;
		return SetSprite(name);
	}
	public void SetSprite(tk2dSpriteCollectionData collection, int id) {
		Collection = collection;
		spriteId = id;
	}
	public int GetSpriteIdByName(string name) { return Collection.GetSpriteIdByName(name); }

	/// <summary>The current sprite's definition, or null if the id is not in the collection.</summary>
	public tk2dSpriteDefinition GetCurrentSpriteDef() {
		if (Collection == null || spriteId < 0 || spriteId >= Collection.spriteDefinitions.Length) return null;
		return Collection.spriteDefinitions[spriteId];
	}
	public tk2dSpriteDefinition CurrentSprite { get { return GetCurrentSpriteDef(); } }

	/// <summary>The mesh's bounds in the sprite's own space, centred on its origin.</summary>
	public Bounds GetBounds() { return new Bounds(Vector3.zero, meshSize); }
}

public class tk2dSprite : tk2dBaseSprite {
	/// <summary>Adds a sprite showing the named sprite of a collection to a GameObject.</summary>
	public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData collection, string spriteName) {
		tk2dSprite sprite = go.AddComponent<tk2dSprite>();
		sprite.SetSprite(collection, spriteName);
		return sprite;
	}
}

public class tk2dSlicedSprite : tk2dBaseSprite {
	[SerializeField] Vector2 size = new Vector2(1, 1);
	public float borderTop, borderBottom, borderLeft, borderRight;

	public Vector2 dimensions {
		get { return size; }
		set { size = value; updateRenderer(); }
	}
	protected override Vector3 meshSize { get { return new Vector3(size.x * scale.x, size.y * scale.y, 1); } }

	/// <summary>Rebuilds the mesh after the borders change: there is no mesh, so only the renderer's size.</summary>
	public void Build() { updateRenderer(); }
}

public class tk2dTiledSprite : tk2dBaseSprite {
	[SerializeField] Vector2 size = new Vector2(1, 1);

	public Vector2 dimensions {
		get { return size; }
		set { size = value; updateRenderer(); }
	}
	protected override Vector3 meshSize { get { return new Vector3(size.x * scale.x, size.y * scale.y, 1); } }
}
