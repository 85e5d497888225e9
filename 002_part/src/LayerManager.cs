/*
 * Holds layer numbers looked up by name when the class is initialised, and builds physics masks
 * for a two-player setup. Player and Mine hold one layer per player, indexed by player number 0 or
 * 1.
 */
using System;
using UnityEngine;

[System.Serializable]
public class LayerManager : MonoBehaviour {
	public static int collisionMaskForPlayer(int playerNumber) {
		// Assumes playerNumber is 0 or 1. For player 0 the mask covers Default, Obstacles,
		// MineOwner1 and Mine1, so a player hits the opponent and the opponent's mines but not its
		// own.
		int otherPlayerNumber = 1 - playerNumber;
		return 1 << Default | 1 << Obstacles | 1 << Player[otherPlayerNumber] | 1 << Mine[otherPlayerNumber];
	}

	/// <summary>
	/// Applies the layer depth-first to the whole subtree.
	/// </summary>
	public static void recursiveSetLayer(Transform transform, int layer) {
		transform.gameObject.layer = layer;
		foreach (Transform child in transform)
		{
			recursiveSetLayer(child, layer);
		}
	}

	[System.NonSerialized]
	public static int Default = LayerMask.NameToLayer("Default");
	[System.NonSerialized]
	public static int Disabled = LayerMask.NameToLayer("Disabled");
	[System.NonSerialized]
	public static int Obstacles = LayerMask.NameToLayer("Obstacles");
	[System.NonSerialized]
	public static int Metallic = LayerMask.NameToLayer("Metallic");
	[System.NonSerialized]
	public static int Ghost = LayerMask.NameToLayer("Ghost");
	[System.NonSerialized]
	public static int Shield = LayerMask.NameToLayer("Shield");
	[System.NonSerialized]
	public static int[] Player = (int[])new UnityScript.Lang.Array(new object[] {
				LayerMask.NameToLayer("MineOwner0"),
				LayerMask.NameToLayer("MineOwner1")}).ToBuiltin(typeof(int));
	[System.NonSerialized]
	public static int[] Mine = (int[])new UnityScript.Lang.Array(new object[] {
				LayerMask.NameToLayer("Mine0"),
				LayerMask.NameToLayer("Mine1")}).ToBuiltin(typeof(int));
}
