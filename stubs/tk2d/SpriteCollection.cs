// Stand-in for 2D Toolkit's sprite collections (tk2dSpriteCollectionData with its
// tk2dSpriteDefinition entries, tk2dSpriteCollectionSize) and tk2dSpriteFromTexture, which makes
// a sprite out of a texture at run time. There is no art: a collection is a list of sprite names,
// and a name asked for that is not there yet is added.
using System;
using UnityEngine;

public class tk2dSpriteDefinition {
	public string name;
}

public class tk2dSpriteCollectionData : UnityEngine.Object {
	/// <summary>The collection sprites start on.</summary>
	internal static readonly tk2dSpriteCollectionData shared = new tk2dSpriteCollectionData();

	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

	/// <summary>The id of the named sprite; a name not yet in the collection is added at the end.</summary>
	public int GetSpriteIdByName(string name) {
		for (int i = 0; i < spriteDefinitions.Length; i++) if (spriteDefinitions[i].name == name) return i;
		Array.Resize(ref spriteDefinitions, spriteDefinitions.Length + 1);
		spriteDefinitions[spriteDefinitions.Length - 1] = new tk2dSpriteDefinition { name = name };
		return spriteDefinitions.Length - 1;
	}
}

/// <summary>How big a collection's sprites are drawn; only the tk2dCamera's pixel-perfect size exists here.</summary>
public class tk2dSpriteCollectionSize {
	public static tk2dSpriteCollectionSize ForTk2dCamera() { return new tk2dSpriteCollectionSize(); }
}

public class tk2dSpriteFromTexture : MonoBehaviour {
	public Texture texture;
	public tk2dSpriteCollectionSize spriteCollectionSize;
	public tk2dBaseSprite.Anchor anchor;

	/// <summary>
	/// Shows the texture as a sprite on this object: adds a tk2dSprite if there is none and gives
	/// it a collection of its own holding one sprite named after the texture.
	/// </summary>
	public void Create(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor) {
		spriteCollectionSize = size;
		this.texture = texture;
		this.anchor = anchor;
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite == null) sprite = gameObject.AddComponent<tk2dSprite>();
		tk2dSpriteCollectionData collection = new tk2dSpriteCollectionData();
		collection.name = texture.name;
		sprite.SetSprite(collection, texture.name);
		if (sprite.renderer != null) sprite.renderer.material.mainTexture = texture;
	}
}
