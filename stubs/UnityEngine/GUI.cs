// Stand-in for the Unity engine's immediate-mode GUI, drawn nowhere: each OnGUI pass records the
// labels it shows, and the host or a test plays the user by naming a button to click, a value to
// type into the text field of a row, or a toggle to set, keyed by the row's label.
using System.Collections.Generic;

namespace UnityEngine {
	public class GUIStyle {
		public int fontSize;
	}
	public class GUISkin {
		public GUIStyle label = new GUIStyle();
		public GUIStyle textField = new GUIStyle();
		public GUIStyle button = new GUIStyle();
	}
	public class GUILayoutOption { }

	public static class GUI {
		public delegate void WindowFunction(int id);
		public static GUISkin skin = new GUISkin();
		/// <summary>The labels shown in the last OnGUI pass, in order.</summary>
		public static List<string> labels = new List<string>();
		/// <summary>Text typed by the user, by the label of the row it was typed in.</summary>
		public static Dictionary<string, string> typed = new Dictionary<string, string>();
		public static Dictionary<string, bool> toggled = new Dictionary<string, bool>();
		/// <summary>Buttons the user presses, by their text; each press is used once.</summary>
		public static List<string> clicks = new List<string>();
		internal static string lastLabel;
		internal static int lastFrame = -1;

		internal static void shown(string label) {
			if (lastFrame != Time.frameCount) { labels.Clear(); lastFrame = Time.frameCount; }
			labels.Add(label);
			lastLabel = label;
		}
		internal static void reset() {
			labels.Clear(); typed.Clear(); toggled.Clear(); clicks.Clear();
			lastLabel = null; lastFrame = -1;
		}
	}

	public static class GUILayout {
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.shown(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.clicks.Remove(text); }
		public static string TextField(string text, params GUILayoutOption[] options) {
			string value;
			return GUI.lastLabel != null && GUI.typed.TryGetValue(GUI.lastLabel, out value) ? value : text;
		}
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) {
			bool set;
			return GUI.lastLabel != null && GUI.toggled.TryGetValue(GUI.lastLabel, out set) ? set : value;
		}
		public static Rect Window(int id, Rect rect, GUI.WindowFunction draw, string text) {
			GUI.shown(text);
			draw(id);
			return rect;
		}
	}
}
