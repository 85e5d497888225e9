// Stand-in for the UnityScript.Lang runtime: the dynamic, untyped Array of UnityScript.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityScript.Lang {
	public class Array : ICollection {
		readonly List<object> items = new List<object>();

		public Array() {
		}

		// Each argument becomes one element, so new Array("Comparison") holds that one string.
		public Array(params object[] values) {
			if (values != null) items.AddRange(values);
		}

		public int length {
			get { return items.Count; }
		}

		// Setting past the end grows the array with nulls.
		public object this[int index] {
			get { return items[index]; }
			set {
				while (items.Count <= index) items.Add(null);
				items[index] = value;
			}
		}

		public void Push(object value) {
			items.Add(value);
		}

		public void push(object value) {
			items.Add(value);
		}

		public void Add(object value) {
			items.Add(value);
		}

		// Removes and returns the first element, or null when empty.
		public object Shift() {
			if (items.Count == 0) return null;
			object first = items[0];
			items.RemoveAt(0);
			return first;
		}

		// A new array with this array's elements followed by other's.
		public Array Concat(ICollection other) {
			Array result = new Array();
			result.items.AddRange(items);
			if (other != null) {
				foreach (object value in other) result.items.Add(value);
			}
			return result;
		}

		// A typed System.Array of the given element type, each element coerced to it.
		public System.Array ToBuiltin(Type type) {
			System.Array result = System.Array.CreateInstance(type, items.Count);
			for (int i = 0; i < items.Count; i++) {
				result.SetValue(Boo.Lang.Runtime.RuntimeServices.Coerce(items[i], type), i);
			}
			return result;
		}

		public override string ToString() {
			return string.Join(",", items);
		}

		// Enumerates the elements as they were when it began: what is added meanwhile waits for
		// the next pass (EventManager.trigger relies on it when a handler subscribes).
		public IEnumerator GetEnumerator() {
			return items.ToArray().GetEnumerator();
		}

		int ICollection.Count {
			get { return items.Count; }
		}

		bool ICollection.IsSynchronized {
			get { return false; }
		}

		object ICollection.SyncRoot {
			get { return this; }
		}

		void ICollection.CopyTo(System.Array array, int index) {
			((ICollection)items).CopyTo(array, index);
		}
	}
}
