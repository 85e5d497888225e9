// Stand-in for HOTween's Tweener: one running tween of a target's fields or properties, with
// Kill and Complete. HOTween.update steps it each frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;

namespace Holoville.HOTween {
	public class Tweener {
		readonly object target;
		readonly float duration;
		readonly EaseType ease;
		readonly int loops;
		readonly LoopType loopType;
		readonly List<PropTween> props = new List<PropTween>();
		readonly TweenDelegate.TweenCallback onUpdate, onComplete;
		readonly TweenDelegate.TweenCallbackWParms onUpdateWParms, onCompleteWParms;
		readonly object[] onUpdateParms, onCompleteParms;
		float delayLeft, elapsed;
		int loop;
		bool started, backwards;
		/// <summary>Killed, completed or dropped; HOTween.update removes it.</summary>
		internal bool done;

		internal Tweener(object target, float duration, TweenParms p) {
			this.target = target;
			this.duration = duration;
			ease = p.ease;
			delayLeft = p.delay;
			loops = p.loops == 0 ? 1 : p.loops;
			loopType = p.loopType;
			onUpdate = p.onUpdate;
			onComplete = p.onComplete;
			onUpdateWParms = p.onUpdateWParms;
			onCompleteWParms = p.onCompleteWParms;
			onUpdateParms = p.onUpdateParms;
			onCompleteParms = p.onCompleteParms;
			if (targetGone()) return;
			foreach (KeyValuePair<string, object> kv in p.props) {
				PropTween pt = PropTween.make(target, kv.Key, kv.Value);
				if (pt != null) props.Add(pt);
				else UnityEngine.Debug.LogWarning("HOTween: no tweenable \"" + kv.Key + "\" on " + target.GetType().Name + " for a " + (kv.Value == null ? "null" : kv.Value.GetType().Name));
			}
		}

		/// <summary>Stops the tween where it is, without calling OnComplete.</summary>
		public void Kill() {
			done = true;
		}

		/// <summary>Jumps to the end of the last loop (the current one when looping forever) and
		/// calls OnComplete. Does nothing once the tween was killed or has completed.</summary>
		public void Complete() {
			if (done) return;
			if (targetGone()) {
				done = true;
				return;
			}
			begin();
			if (loops > 0) nextLoop(loops - 1 - loop);
			finish();
		}

		internal void step(float dt) {
			if (targetGone()) {
				done = true;
				return;
			}
			if (delayLeft > 0) {
				delayLeft -= dt;
				if (delayLeft > 0) return;
				dt = -delayLeft;
				delayLeft = 0;
			}
			begin();
			elapsed += dt;
			if (duration <= 0) {
				finish();
				return;
			}
			while (elapsed >= duration && (loops < 0 || loop < loops - 1)) {
				elapsed -= duration;
				nextLoop(1);
			}
			if (loops > 0 && elapsed >= duration) {
				finish();
				return;
			}
			apply(elapsed / duration);
			call(onUpdate, onUpdateWParms, onUpdateParms);
		}

		bool targetGone() {
			return target == null || (target is UnityEngine.Object o && o == null);
		}

		void begin() {
			if (started) return;
			started = true;
			foreach (PropTween p in props) p.capture();
		}

		void nextLoop(int n) {
			if (n <= 0) return;
			loop += n;
			if (loopType == LoopType.Yoyo) backwards ^= n % 2 == 1;
			else if (loopType == LoopType.Incremental) foreach (PropTween p in props) p.shift(n);
		}

		void apply(double t) {
			double x = backwards ? 1 - t : t;
			double e = x <= 0 ? 0 : x >= 1 ? 1 : Easing.apply(ease, x);
			foreach (PropTween p in props) p.set(e);
		}

		void finish() {
			apply(1);
			call(onUpdate, onUpdateWParms, onUpdateParms);
			if (done) return;
			done = true;
			call(onComplete, onCompleteWParms, onCompleteParms);
		}

		void call(TweenDelegate.TweenCallback plain, TweenDelegate.TweenCallbackWParms withParms, object[] parms) {
			try {
				if (plain != null) plain();
				if (withParms != null) withParms(new TweenEvent(this, parms));
			} catch (Exception e) {
				UnityEngine.Debug.LogException(e);
			}
		}
	}

	/// <summary>One tweened member. Numbers are tweened as one value; structs (Vector2, Vector3,
	/// Color...) field by field, using the fields the end value has too.</summary>
	sealed class PropTween {
		const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
		readonly object target;
		readonly PropertyInfo prop;
		readonly FieldInfo field;
		readonly Type type;
		/// <summary>The member type's fields that are tweened, or null when it is a number.</summary>
		readonly FieldInfo[] parts;
		readonly double[] from, to;

		PropTween(object target, PropertyInfo prop, FieldInfo field, FieldInfo[] parts, double[] to) {
			this.target = target;
			this.prop = prop;
			this.field = field;
			type = prop != null ? prop.PropertyType : field.FieldType;
			this.parts = parts;
			this.to = to;
			from = new double[to.Length];
		}

		/// <summary>Null when the target has no such member or endValue does not fit its type.</summary>
		internal static PropTween make(object target, string name, object endValue) {
			if (endValue == null) return null;
			PropertyInfo prop = null;
			FieldInfo field = null;
			for (Type t = target.GetType(); t != null && prop == null && field == null; t = t.BaseType) {
				PropertyInfo p = t.GetProperty(name, all);
				if (p != null && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0) prop = p;
				else field = t.GetField(name, all);
			}
			if (prop == null && field == null) return null;
			Type type = prop != null ? prop.PropertyType : field.FieldType;
			Type endType = endValue.GetType();
			if (isNumber(type)) {
				if (!isNumber(endType)) return null;
				return new PropTween(target, prop, field, null, new double[] { Convert.ToDouble(endValue) });
			}
			if (!type.IsValueType || isNumber(endType)) return null;
			List<FieldInfo> parts = new List<FieldInfo>();
			List<double> to = new List<double>();
			foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) {
				FieldInfo ef = endType.GetField(f.Name, BindingFlags.Public | BindingFlags.Instance);
				if (!isNumber(f.FieldType) || ef == null || !isNumber(ef.FieldType)) continue;
				parts.Add(f);
				to.Add(Convert.ToDouble(ef.GetValue(endValue)));
			}
			if (parts.Count == 0) return null;
			return new PropTween(target, prop, field, parts.ToArray(), to.ToArray());
		}

		static bool isNumber(Type t) {
			return t.IsPrimitive && t != typeof(bool) && t != typeof(char) && t != typeof(IntPtr) && t != typeof(UIntPtr);
		}

		object get() {
			return prop != null ? prop.GetValue(target, null) : field.GetValue(target);
		}

		void put(object v) {
			if (prop != null) prop.SetValue(target, v, null);
			else field.SetValue(target, v);
		}

		/// <summary>Reads the start values from the member.</summary>
		internal void capture() {
			object v = get();
			if (parts == null) from[0] = Convert.ToDouble(v);
			else for (int i = 0; i < parts.Length; i++) from[i] = Convert.ToDouble(parts[i].GetValue(v));
		}

		/// <summary>Moves the range on n times by its own length, for Incremental loops.</summary>
		internal void shift(int n) {
			for (int i = 0; i < to.Length; i++) {
				double d = to[i] - from[i];
				from[i] = to[i] + (n - 1) * d;
				to[i] += n * d;
			}
		}

		/// <summary>Writes the value at eased progress e (exactly the end value at 1).</summary>
		internal void set(double e) {
			if (parts == null) {
				put(convert(value(0, e), type));
				return;
			}
			object v = get();
			for (int i = 0; i < parts.Length; i++) parts[i].SetValue(v, convert(value(i, e), parts[i].FieldType));
			put(v);
		}

		double value(int i, double e) {
			if (e == 1) return to[i];
			if (e == 0) return from[i];
			return from[i] + (to[i] - from[i]) * e;
		}

		static object convert(double d, Type t) {
			if (t != typeof(float) && t != typeof(double)) d = Math.Round(d);
			return Convert.ChangeType(d, t);
		}
	}
}
