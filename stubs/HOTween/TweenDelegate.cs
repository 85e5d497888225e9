// Stand-in for HOTween's callback types: the TweenDelegate callbacks and the TweenEvent that
// callbacks with parameters receive.
namespace Holoville.HOTween.Core {
	public static class TweenDelegate {
		public delegate void TweenCallback();
		public delegate void TweenCallbackWParms(TweenEvent e);
	}
}

namespace Holoville.HOTween {
	public class TweenEvent {
		/// <summary>The tween that raised the callback.</summary>
		public readonly Tweener tween;
		/// <summary>The extra arguments given to OnUpdate / OnComplete, in order.</summary>
		public readonly object[] parms;

		internal TweenEvent(Tweener tween, object[] parms) {
			this.tween = tween;
			this.parms = parms;
		}
	}
}
