// Stand-in for 2D Toolkit's tk2dTextMesh and its font asset tk2dFontData. Nothing is drawn. As
// there is no font, every character is a cell 20 units wide and 32 high before the mesh's scale;
// the text mesh carries a MeshRenderer, added in Awake if the object has none, that Commit sizes
// to the committed text.
using System;
using System.Text;
using UnityEngine;

public class tk2dFontData : UnityEngine.Object { }

public class tk2dTextMesh : MonoBehaviour {
	const float charWidth = 20, lineHeight = 32;

	public string text = "";
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public tk2dFontData font;
	public TextAnchor anchor = TextAnchor.LowerLeft;
	public int maxChars = 100;
	/// <summary>Whether inline colour codes are read; there is no colour to change here.</summary>
	public bool formatting;
	/// <summary>Lines are wrapped at spaces to this width in font units (before scale); 0 or less does not wrap.</summary>
	public int wordWrapWidth;

	void Awake() {
		if (GetComponent<Renderer>() == null) gameObject.AddComponent<MeshRenderer>();
		Commit();
	}

	/// <summary>Pushes text and settings to the mesh: here, sizes the renderer to the text.</summary>
	public void Commit() {
		Renderer r = GetComponent<Renderer>();
		if (r == null) return;
		Vector3 size = GetEstimatedMeshBoundsForString(text).size;
		r.size = new Vector3(size.x, size.y, 1);
	}

	/// <summary>The text as it would be laid out: wrapped at spaces to wordWrapWidth.</summary>
	public string FormatText(string unformatted) {
		if (unformatted == null) return "";
		if (wordWrapWidth <= 0) return unformatted;
		int perLine = Math.Max(1, (int)(wordWrapWidth / charWidth));
		StringBuilder result = new StringBuilder();
		string[] lines = unformatted.Split('\n');
		for (int l = 0; l < lines.Length; l++) {
			if (l > 0) result.Append('\n');
			int lineLength = 0;
			foreach (string word in lines[l].Split(' ')) {
				if (lineLength > 0 && lineLength + 1 + word.Length > perLine) {
					result.Append('\n');
					lineLength = 0;
				} else if (lineLength > 0) {
					result.Append(' ');
					lineLength++;
				}
				result.Append(word);
				lineLength += word.Length;
			}
		}
		return result.ToString();
	}

	/// <summary>The laid-out string's bounds in the text mesh's own space, scale included, centred on its origin.</summary>
	public Bounds GetEstimatedMeshBoundsForString(string str) {
		string[] lines = FormatText(str).Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Math.Max(longest, line.Length);
		return new Bounds(Vector3.zero, new Vector3(longest * charWidth * scale.x, lines.Length * lineHeight * scale.y, 0));
	}
}
