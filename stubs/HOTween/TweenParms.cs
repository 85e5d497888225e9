// Stand-in for HOTween's TweenParms: the chained settings of one tween (props with end values,
// ease, delay, loops and the update / complete callbacks).
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween {
	public class TweenParms {
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		// Without Ease() a tween eases out (quad); callers that want constant speed ask for Linear.
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal TweenDelegate.TweenCallback onUpdate, onComplete;
		internal TweenDelegate.TweenCallbackWParms onUpdateWParms, onCompleteWParms;
		internal object[] onUpdateParms, onCompleteParms;

		/// <summary>A field or property of the target, tweened to endValue.</summary>
		public TweenParms Prop(string name, object endValue) {
			props.Add(new KeyValuePair<string, object>(name, endValue));
			return this;
		}

		public TweenParms Ease(EaseType easeType) {
			ease = easeType;
			return this;
		}

		public TweenParms Delay(float seconds) {
			delay = seconds;
			return this;
		}

		/// <summary>Plays the tween count times; a negative count loops forever.</summary>
		public TweenParms Loops(int count, LoopType type) {
			loops = count;
			loopType = type;
			return this;
		}

		public TweenParms OnUpdate(TweenDelegate.TweenCallback callback) {
			onUpdate = callback;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback callback) {
			onComplete = callback;
			return this;
		}
	}

	/// <summary>The callbacks that take a TweenEvent. They are extension methods so that a
	/// parameterless `delegate { }` binds to the plain TweenCallback overload instead of being
	/// ambiguous with these (the compiler looks at extensions only when no instance method fits).</summary>
	public static class TweenParmsCallbacks {
		/// <summary>The callback gets parms back in TweenEvent.parms.</summary>
		public static TweenParms OnUpdate(this TweenParms p, TweenDelegate.TweenCallbackWParms callback, params object[] parms) {
			p.onUpdateWParms = callback;
			p.onUpdateParms = parms;
			return p;
		}

		/// <summary>The callback gets parms back in TweenEvent.parms.</summary>
		public static TweenParms OnComplete(this TweenParms p, TweenDelegate.TweenCallbackWParms callback, params object[] parms) {
			p.onCompleteWParms = callback;
			p.onCompleteParms = parms;
			return p;
		}
	}
}
