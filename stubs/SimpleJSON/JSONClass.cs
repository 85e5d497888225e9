// Stand-in for SimpleJSON's JSONClass: a JSON object, keys kept in the order first set.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SimpleJSON {
	/// <summary>
	/// Keeps each value in a dictionary and each key in a parallel list, so enumeration and written
	/// JSON follow first-set order. Both must change together: re-setting a key keeps its place,
	/// and Remove drops it from both.
	/// </summary>
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>> {
		Dictionary<string, JSONNode> values = new Dictionary<string, JSONNode>();
		List<string> keys = new List<string>();

		// A missing key (or one holding null) reads as a missing node; assigning sets the key.
		public override JSONNode this[string key] {
			get {
				JSONNode node;
				if (key != null && values.TryGetValue(key, out node) && !node.IsNull) return node;
				return new JSONLazy(this, key);
			}
			set {
				if (key == null) return;
				if (!values.ContainsKey(key)) keys.Add(key);
				values[key] = Unwrap(value);
			}
		}

		public bool HasKey(string key) {
			return key != null && values.ContainsKey(key);
		}

		public void Remove(string key) {
			if (key != null && values.Remove(key)) keys.Remove(key);
		}

		public override int Count {
			get { return keys.Count; }
		}

		public override IEnumerable<JSONNode> Childs {
			get {
				foreach (string key in keys) yield return values[key];
			}
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() {
			foreach (string key in keys.ToArray()) yield return new KeyValuePair<string, JSONNode>(key, values[key]);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		// {"x": .., "y": .., "z": ..}
		public override Vector3 AsVector3 {
			get { return new Vector3(this["x"].AsFloat, this["y"].AsFloat, this["z"].AsFloat); }
		}

		internal override void Write(StringBuilder sb) {
			sb.Append('{');
			for (int i = 0; i < keys.Count; i++) {
				if (i > 0) sb.Append(',');
				JSONData.Quote(sb, keys[i]);
				sb.Append(':');
				values[keys[i]].Write(sb);
			}
			sb.Append('}');
		}
	}
}
