// Stand-in for SimpleJSON's JSONArray: an ordered list of nodes.
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SimpleJSON {
	public class JSONArray : JSONNode, IEnumerable<JSONNode> {
		List<JSONNode> items = new List<JSONNode>();

		// An index past the end reads as a missing node; assigning to it appends.
		public override JSONNode this[int index] {
			get {
				if (index < 0 || index >= items.Count || items[index].IsNull) return new JSONLazy(this, index);
				return items[index];
			}
			set {
				value = Unwrap(value);
				if (index >= 0 && index < items.Count) items[index] = value;
				else items.Add(value);
			}
		}

		public override int Count {
			get { return items.Count; }
		}

		public override void Add(JSONNode item) {
			items.Add(Unwrap(item));
		}

		public override IEnumerable<JSONNode> Childs {
			get { return items; }
		}

		public IEnumerator<JSONNode> GetEnumerator() {
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return items.GetEnumerator();
		}

		// [x, y, z]
		public override Vector3 AsVector3 {
			get { return new Vector3(this[0].AsFloat, this[1].AsFloat, this[2].AsFloat); }
		}

		internal override void Write(StringBuilder sb) {
			sb.Append('[');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) sb.Append(',');
				items[i].Write(sb);
			}
			sb.Append(']');
		}
	}
}
