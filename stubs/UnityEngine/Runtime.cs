// Stand-in for the Unity engine's runtime services: Time, Input (set by the host through
// Engine's device calls), Screen, SystemInfo, Application, Debug and PlayerPrefs (kept in the file
// that the PLAYERPREFS_PATH environment variable names, else in memory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine {
	public static class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime = 0.02f;
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1;
		internal static void reset() {
			time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0;
			frameCount = 0; timeScale = 1; fixedDeltaTime = 0.02f;
		}
	}

	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319, Mouse0 = 323, Mouse1 = 324 }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch {
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input {
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
		internal static bool[] buttons = new bool[3], lastButtons = new bool[3];
		internal static List<Touch> touches = new List<Touch>();
		public static Vector3 mousePosition { get; internal set; }

		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && lastKeys.Contains(key); }
		public static bool GetMouseButtonDown(int b) { return buttons[b] && !lastButtons[b]; }
		public static bool GetMouseButtonUp(int b) { return !buttons[b] && lastButtons[b]; }
		// Fire1 is the left mouse button or a touch.
		public static bool GetButton(string name) { return name == "Fire1" && buttons[0]; }
		// No axis is ever moved here.
		public static float GetAxis(string name) { return 0; }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int i) { return touches[i]; }

		internal static void endFrame() {
			lastKeys = new HashSet<KeyCode>(keys);
			Array.Copy(buttons, lastButtons, buttons.Length);
		}
		internal static void reset() {
			keys.Clear(); lastKeys.Clear(); touches.Clear();
			buttons = new bool[3]; lastButtons = new bool[3];
			mousePosition = Vector3.zero;
		}
	}

	public static class Screen {
		/// <summary>
		/// Screen size is fixed at 768 by 1024 here unless code assigns it, unlike Unity, where
		/// Screen.width and Screen.height report the actual display.
		/// </summary>
		public static int width = 768;
		public static int height = 1024;
		public static int sleepTimeout;
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class SystemInfo {
		/// <summary>
		/// deviceModel is the OS architecture plus the machine name in this stub, unlike Unity,
		/// which gives the device's hardware model.
		/// </summary>
		public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// Graphics memory and shader level read 0 in this stub, unlike Unity, which reports the
		/// graphics device's values.
		/// </summary>
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
	}

	public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback logCallback;
		static bool inCallback;
		public static string loadedLevelName { get; internal set; }
		public static int loadedLevel { get { return Engine.levels.IndexOf(loadedLevelName); } }
		/// <summary>
		/// isPlaying is always true and platform is always Android here, unlike Unity, where
		/// isPlaying is false in edit mode and platform names the player actually running.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static void LoadLevel(string name) { Engine.loadLevel(name, null); }
		public static void LoadLevel(int index) { LoadLevel(Engine.levels[index]); }
		public static AsyncOperation LoadLevelAsync(string name) {
			AsyncOperation operation = new AsyncOperation();
			Engine.loadLevel(name, operation);
			return operation;
		}
		public static void Quit() {
			if (Engine.quitRequested) return;
			Engine.quitRequested = true;
			Engine.broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
		}
		public static void OpenURL(string url) { Engine.openUrl(url); }
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		// What the callback itself logs does not come back to it.
		internal static void log(string message, string stackTrace, LogType type) {
			if (logCallback == null || inCallback) return;
			inCallback = true;
			try {
				logCallback(message, stackTrace, type);
			} finally {
				inCallback = false;
			}
		}
		internal static void reset() { logCallback = null; loadedLevelName = null; }
	}

	public static class Debug {
		public static void Log(object message) { Engine.log(text(message), "", LogType.Log); }
		/// <summary>
		/// The context object is ignored in this stub, while Unity uses it to select that object
		/// when the message is clicked in the Console.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Engine.log(text(message), "", LogType.Warning); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Engine.log(text(message), Environment.StackTrace, LogType.Error); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Engine.log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception); }
		/// <summary>
		/// DrawRay draws nothing here, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
		static string text(object message) { return message == null ? "Null" : message.ToString(); }
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> prefs;
		static string path { get { return Environment.GetEnvironmentVariable("PLAYERPREFS_PATH"); } }

		static Dictionary<string, object> all {
			get {
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, object>();
				string file = path;
				if (!string.IsNullOrEmpty(file) && File.Exists(file)) {
					foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject()) {
						JsonElement v = p.Value;
						if (v.ValueKind == JsonValueKind.String) prefs[p.Name] = v.GetString();
						else if (v.TryGetInt32(out int i)) prefs[p.Name] = i;
						else prefs[p.Name] = (float)v.GetDouble();
					}
				}
				return prefs;
			}
		}

		public static bool HasKey(string key) { return all.ContainsKey(key); }
		public static void DeleteKey(string key) { all.Remove(key); }
		public static void DeleteAll() { all.Clear(); }
		public static void SetInt(string key, int value) { all[key] = value; }
		public static void SetFloat(string key, float value) { all[key] = value; }
		public static void SetString(string key, string value) { all[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int fallback) { object v; return all.TryGetValue(key, out v) && v is int ? (int)v : fallback; }
		public static float GetFloat(string key) { return GetFloat(key, 0); }
		public static float GetFloat(string key, float fallback) { object v; return all.TryGetValue(key, out v) && v is float ? (float)v : fallback; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string fallback) { object v; return all.TryGetValue(key, out v) && v is string ? (string)v : fallback; }

		/// <summary>Writes the prefs to the file; floats are kept with a fraction so they read back as floats.</summary>
		public static void Save() {
			string file = path;
			if (string.IsNullOrEmpty(file)) return;
			using (MemoryStream stream = new MemoryStream()) {
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
					writer.WriteStartObject();
					foreach (KeyValuePair<string, object> p in all) {
						if (p.Value is string) writer.WriteString(p.Key, (string)p.Value);
						else if (p.Value is int) writer.WriteNumber(p.Key, (int)p.Value);
						else { writer.WritePropertyName(p.Key); writer.WriteRawValue(((float)p.Value).ToString("0.0########", System.Globalization.CultureInfo.InvariantCulture)); }
					}
					writer.WriteEndObject();
				}
				File.WriteAllBytes(file, stream.ToArray());
			}
		}

		internal static void reset() { prefs = null; }
	}
}
