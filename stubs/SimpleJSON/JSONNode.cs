// Stand-in for SimpleJSON's JSONNode: the base of every JSON value, with the indexers,
// conversions and As* readers the game's scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace SimpleJSON {
	public abstract class JSONNode {
		// Reading a missing key or index gives a node that equals null, reads as "" or 0, and
		// attaches itself to its parent once something is assigned into it.
		public virtual JSONNode this[string key] {
			get { return new JSONLazy(this, key); }
			set { }
		}

		public virtual JSONNode this[int index] {
			get { return new JSONLazy(this, index); }
			set { }
		}

		public virtual string Value {
			get { return ""; }
			set { }
		}

		public virtual int Count {
			get { return 0; }
		}

		public virtual void Add(JSONNode item) {
		}

		public virtual IEnumerable<JSONNode> Childs {
			get { yield break; }
		}

		public IEnumerable<JSONNode> Children {
			get { return Childs; }
		}

		public virtual JSONArray AsArray {
			get { return this as JSONArray; }
		}

		public virtual JSONClass AsObject {
			get { return this as JSONClass; }
		}

		public int AsInt {
			get {
				string v = Value;
				int i;
				if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
				double d;
				if (!double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || double.IsNaN(d)) return 0;
				if (d >= int.MaxValue) return int.MaxValue;
				if (d <= int.MinValue) return int.MinValue;
				return (int)d;
			}
		}

		public float AsFloat {
			get { return ParseFloat(Value); }
		}

		public virtual bool AsBool {
			get {
				string v = Value.Trim();
				bool b;
				if (bool.TryParse(v, out b)) return b;
				double d;
				return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && d != 0;
			}
			set { }
		}

		public virtual Vector3 AsVector3 {
			get {
				string[] parts = Parts(Value);
				return new Vector3(ParseFloat(Part(parts, 0)), ParseFloat(Part(parts, 1)), ParseFloat(Part(parts, 2)));
			}
		}

		// Reads "RGBA(255, 55, 59, 255)" as written for Color32, and also the float form
		// "RGBA(1.000, 0.216, 0.231, 1.000)" of a Color.
		public Color32 AsColor32 {
			get {
				string[] parts = Parts(Value);
				if (parts.Length < 3) return new Color32(0, 0, 0, 0);
				bool floats = false;
				foreach (string p in parts) {
					if (p.IndexOfAny(new char[] { '.', 'e', 'E' }) >= 0) floats = true;
				}
				byte[] c = new byte[] { 0, 0, 0, 255 };
				for (int i = 0; i < 4 && i < parts.Length; i++) {
					double d;
					double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d);
					if (floats) d = d * 255;
					if (double.IsNaN(d)) d = 0;
					c[i] = (byte)Math.Round(Math.Max(0, Math.Min(255, d)));
				}
				return new Color32(c[0], c[1], c[2], c[3]);
			}
		}

		// True for a JSON null and for a missing key that nothing was assigned into yet.
		internal virtual bool IsNull {
			get { return false; }
		}

		// What the implicit string conversion gives: the value of a leaf, JSON text for
		// objects and arrays, null for a JSON null or a missing key.
		internal virtual string Text {
			get { return ToString(); }
		}

		internal abstract void Write(StringBuilder sb);

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		public static implicit operator JSONNode(string s) {
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode node) {
			return ReferenceEquals(node, null) ? null : node.Text;
		}

		public static bool operator ==(JSONNode a, object b) {
			if (ReferenceEquals(a, b)) return true;
			JSONNode nodeB = b as JSONNode;
			bool aNull = ReferenceEquals(a, null) || a.IsNull;
			bool bNull = ReferenceEquals(b, null) || (!ReferenceEquals(nodeB, null) && nodeB.IsNull);
			return aNull && bNull;
		}

		public static bool operator !=(JSONNode a, object b) {
			return !(a == b);
		}

		public override bool Equals(object obj) {
			return this == obj;
		}

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		// What a container stores for an assigned node: a C# null or an empty missing-key node
		// becomes a JSON null, a filled missing-key node becomes what it holds.
		internal static JSONNode Unwrap(JSONNode node) {
			JSONLazy lazy = node as JSONLazy;
			if (!ReferenceEquals(lazy, null)) node = lazy.Real;
			if (ReferenceEquals(node, null)) return new JSONData((string)null);
			return node;
		}

		internal static string FormatFloat(float f) {
			return f.ToString("R", CultureInfo.InvariantCulture);
		}

		internal static float ParseFloat(string s) {
			float f;
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
			return 0;
		}

		// Splits "(1, 2, 3)", "RGBA(1, 2, 3, 4)" or "[1, 2, 3]", quoted or not, into its parts.
		static string[] Parts(string s) {
			s = s.Trim().Trim('"');
			int open = s.IndexOfAny(new char[] { '(', '[' });
			if (open >= 0) s = s.Substring(open + 1);
			int close = s.IndexOfAny(new char[] { ')', ']' });
			if (close >= 0) s = s.Substring(0, close);
			if (s.Trim().Length == 0) return new string[0];
			string[] parts = s.Split(',');
			for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
			return parts;
		}

		static string Part(string[] parts, int i) {
			return i < parts.Length ? parts[i] : "";
		}
	}
}
