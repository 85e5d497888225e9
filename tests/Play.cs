using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in and the game keep their state in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the engine's part for a test: a fresh start, the objects a scene would hold, frames, and
/// what the game sent to the web page and logged.
/// </summary>
public class Play : IDisposable {
	public readonly List<string> toPage = new List<string>();
	public readonly List<string> logs = new List<string>();
	public readonly List<string> errors = new List<string>();
	public readonly List<string> levels = new List<string>();
	public readonly List<string> urls = new List<string>();

	static Dictionary<FieldInfo, Func<object>> firstValues;

	public Play() {
		Engine.reset();
		if (firstValues == null) firstValues = snapshot();
		foreach (KeyValuePair<FieldInfo, Func<object>> f in firstValues) f.Key.SetValue(null, f.Value());
		Engine.logged += (message, stack, type) => {
			logs.Add(message);
			if (type == LogType.Error || type == LogType.Exception) errors.Add(message);
		};
		Engine.levelLoading += level => levels.Add(level);
		Engine.urlOpened += url => urls.Add(url);
		AndroidJavaObject.called += onJava;
	}

	// Every static field of the game and the stand-ins goes back to its first value; a
	// collection comes back anew with its first items.
	static Dictionary<FieldInfo, Func<object>> snapshot() {
		Dictionary<FieldInfo, Func<object>> values = new Dictionary<FieldInfo, Func<object>>();
		foreach (Type type in typeof(Engine).Assembly.GetTypes()) {
			if (type.ContainsGenericParameters) continue;
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.IsLiteral || f.IsInitOnly) continue;
				object value = f.GetValue(null);
				System.Collections.ICollection items = value as System.Collections.ICollection;
				MethodInfo add = value == null ? null : value.GetType().GetMethod("Add");
				if (value is Array) {
					Array first = (Array)((Array)value).Clone();
					values[f] = () => first.Clone();
				} else if (items != null && add != null && value.GetType().GetConstructor(Type.EmptyTypes) != null) {
					List<object> first = new List<object>();
					foreach (object item in items) first.Add(item);
					values[f] = () => {
						object fresh = Activator.CreateInstance(value.GetType());
						foreach (object item in first) {
							if (add.GetParameters().Length == 2) add.Invoke(fresh, new object[] { item.GetType().GetProperty("Key").GetValue(item), item.GetType().GetProperty("Value").GetValue(item) });
							else add.Invoke(fresh, new object[] { item });
						}
						return fresh;
					};
				} else values[f] = () => value;
			}
		}
		return values;
	}

	void onJava(AndroidJavaObject java, string method, object[] args) {
		if (method == "EvaluateJS") toPage.Add((string)args[0]);
	}

	public void Dispose() { AndroidJavaObject.called -= onJava; }

	public static T add<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

	/// <summary>The web view, initialised as the page does it.</summary>
	public WebViewObject webView() {
		WebViewObject view = add<WebViewObject>("WebView");
		Engine.frame();
		page("{\"what\":\"webViewObjectInitialized\"}");
		return view;
	}

	/// <summary>The app starts as the host starts it: the Loader scene, then the page says it is ready.</summary>
	public void boot() {
		Engine.levelLoading += scene;
		Application.LoadLevel("Loader");
		Engine.frames(3);
		page("{\"what\":\"webViewObjectInitialized\"}");
	}

	static void scene(string level) {
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		if (level == "Loader") {
			add<Loader>("Loader");
			add<tk2dSprite>("Background");
			add<tk2dSprite>("Pattern");
		} else if (level == "RestartApp") add<RestartApp>("RestartApp");
	}

	/// <summary>The page sends a message; the game takes it in a frame.</summary>
	public void page(string json) {
		((WebViewObject)Object.FindObjectOfType(typeof(WebViewObject))).CallFromJS(json);
		Engine.frame();
	}

	/// <summary>The messages sent to the page with this "what", as JSON text.</summary>
	public List<string> sent(string what) {
		return toPage.FindAll(js => js.Contains("{\"what\":\"" + what + "\""));
	}
}
