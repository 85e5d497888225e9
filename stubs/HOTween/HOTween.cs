// Stand-in for the HOTween tween library's entry point: HOTween.To starts a tween, and a hidden
// GameObject's component advances every live tween once a frame by Time.deltaTime.
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween.Core;

namespace Holoville.HOTween {
	public static class HOTween {
		static readonly List<Tweener> tweens = new List<Tweener>();
		internal static HOTweenComponent runner;

		/// <summary>Tweens the props named in parms from their values when the tween starts (after
		/// any delay) to the given end values, over duration seconds.</summary>
		public static Tweener To(object target, float duration, TweenParms parms) {
			Tweener t = new Tweener(target, duration, parms);
			tweens.Add(t);
			if (runner == null) {
				GameObject go = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<HOTweenComponent>();
			}
			return t;
		}

		/// <summary>Advances every live tween by dt seconds. Tweens started during this call (from a
		/// callback) first move on the next call, so a 0-duration chain advances one step a call.</summary>
		public static void update(float dt) {
			if (tweens.Count == 0) return;
			foreach (Tweener t in tweens.ToArray()) {
				if (t.done) continue;
				try {
					t.step(dt);
				} catch (Exception e) {
					t.done = true;
					UnityEngine.Debug.LogException(e);
				}
			}
			tweens.RemoveAll(t => t.done);
		}
	}
}

namespace Holoville.HOTween.Core {
	/// <summary>Lives on the hidden "HOTween" GameObject; the engine calls its Update each frame.</summary>
	internal sealed class HOTweenComponent : MonoBehaviour {
		void Update() {
			if (ReferenceEquals(Holoville.HOTween.HOTween.runner, this)) Holoville.HOTween.HOTween.update(Time.deltaTime);
		}
	}
}
