// Stand-in helper for the Prime31 plug-ins: on a device their answers come back from the native
// side on a later frame. Queued answers run in the next frame's Update of a hidden object, which
// survives level loads; a destroyed runner (Engine.reset) drops what it still holds.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31 {
	internal class P31Answers : MonoBehaviour {
		static P31Answers runner;
		List<Action> pending = new List<Action>();

		internal static void later(Action answer) {
			if (!runner) {
				GameObject go = new GameObject("Prime31");
				runner = (P31Answers)go.AddComponent(typeof(P31Answers));
				DontDestroyOnLoad(go);
			}
			runner.pending.Add(answer);
		}

		void Update() {
			Action[] now = pending.ToArray();
			pending.Clear();
			foreach (Action answer in now) {
				try {
					answer();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}
}
