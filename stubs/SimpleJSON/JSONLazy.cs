// Part of the SimpleJSON stand-in: what reading a missing key or index returns. It equals null
// and reads as empty until something is assigned into it; then it puts an object, array or
// value in its parent's place and passes everything on to that.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SimpleJSON {
	internal class JSONLazy : JSONNode {
		JSONNode parent;
		string key;
		int index;
		JSONNode real;

		internal JSONLazy(JSONNode parent, string key) {
			this.parent = parent;
			this.key = key;
		}

		internal JSONLazy(JSONNode parent, int index) {
			this.parent = parent;
			this.index = index;
		}

		internal JSONNode Real {
			get { return real; }
		}

		// Uses what the parent holds by now if another reader filled the place, else attaches
		// the fresh node.
		JSONNode Make(JSONNode fresh) {
			if (!ReferenceEquals(real, null)) return real;
			JSONNode existing = key != null ? parent[key] : parent[index];
			JSONLazy lazy = existing as JSONLazy;
			if (!ReferenceEquals(lazy, null)) existing = lazy.real;
			if (!ReferenceEquals(existing, null) && !existing.IsNull) {
				real = existing;
			} else {
				if (key != null) parent[key] = fresh;
				else parent[index] = fresh;
				real = fresh;
			}
			return real;
		}

		public override JSONNode this[string key] {
			get { return ReferenceEquals(real, null) ? new JSONLazy(this, key) : real[key]; }
			set { Make(new JSONClass())[key] = value; }
		}

		public override JSONNode this[int index] {
			get { return ReferenceEquals(real, null) ? new JSONLazy(this, index) : real[index]; }
			set { Make(new JSONArray())[index] = value; }
		}

		public override void Add(JSONNode item) {
			Make(new JSONArray()).Add(item);
		}

		public override string Value {
			get { return ReferenceEquals(real, null) ? "" : real.Value; }
			set {
				if (ReferenceEquals(real, null)) Make(new JSONData(value));
				else real.Value = value;
			}
		}

		public override bool AsBool {
			get { return !ReferenceEquals(real, null) && real.AsBool; }
			set {
				if (ReferenceEquals(real, null)) Make(new JSONData(value));
				else real.AsBool = value;
			}
		}

		public override int Count {
			get { return ReferenceEquals(real, null) ? 0 : real.Count; }
		}

		public override IEnumerable<JSONNode> Childs {
			get { return ReferenceEquals(real, null) ? new JSONNode[0] : real.Childs; }
		}

		public override JSONArray AsArray {
			get { return ReferenceEquals(real, null) ? null : real.AsArray; }
		}

		public override JSONClass AsObject {
			get { return ReferenceEquals(real, null) ? null : real.AsObject; }
		}

		public override Vector3 AsVector3 {
			get { return ReferenceEquals(real, null) ? new Vector3(0, 0, 0) : real.AsVector3; }
		}

		internal override bool IsNull {
			get { return ReferenceEquals(real, null) || real.IsNull; }
		}

		internal override string Text {
			get { return ReferenceEquals(real, null) ? null : real.Text; }
		}

		internal override void Write(StringBuilder sb) {
			if (ReferenceEquals(real, null)) sb.Append("null");
			else real.Write(sb);
		}
	}
}
