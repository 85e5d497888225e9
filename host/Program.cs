// The host example: it plays the engine's part (the Loader scene's objects and the frame loop), the
// web page's part (the messages of an input file, delivered to the web view) and the device's part
// (keys, pause and resume, dialog answers), and prints what the game does.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Program {
	public static int Main(string[] args) {
		if (args.Length != 1) {
			Console.Error.WriteLine("usage: Host <input file>");
			return 2;
		}
		Engine.logged += (message, stack, type) => Console.WriteLine("[" + type.ToString().ToLower() + "] " + message + (type == LogType.Exception ? "\n" + stack : ""));
		Engine.urlOpened += url => Console.WriteLine("[url] " + url);
		Engine.levelLoading += level => {
			Console.WriteLine("[level] " + level);
			scene(level);
		};
		bool pageLoaded = false;
		AndroidJavaObject.called += (java, method, values) => {
			if (method == "LoadURL") pageLoaded = true;
			if (method == "EvaluateJS") Console.WriteLine("[to page] " + toPage((string)values[0]));
			else Console.WriteLine("[web view] " + method + " " + string.Join(", ", values));
		};

		Application.LoadLevel("Loader");
		frame();

		foreach (string raw in File.ReadAllLines(args[0])) {
			string line = raw.Trim();
			if (Engine.quitRequested) break;
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			string[] words = line.Split(' ', 2);
			if (line.StartsWith("{")) {
				// The page talks once the web view has loaded it.
				while (!pageLoaded && !Engine.quitRequested) frame();
				((WebViewObject)UnityEngine.Object.FindObjectOfType(typeof(WebViewObject))).CallFromJS(line);
				frame();
			} else if (words[0] == "wait") {
				for (int i = int.Parse(words[1]); i > 0 && !Engine.quitRequested; i--) frame();
			} else if (words[0] == "key") {
				KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), words[1]);
				Engine.setKey(key, true);
				frame();
				Engine.setKey(key, false);
				frame();
			} else if (words[0] == "pause" || words[0] == "resume") {
				Engine.pause(words[0] == "pause");
				frame();
			} else if (words[0] == "answer") {
				NativeDialogs.Instance.answer(words[1]);
				frame();
			} else if (words[0] == "quit") {
				Application.Quit();
			} else {
				Console.Error.WriteLine("unknown input line: " + line);
				return 2;
			}
		}
		Console.WriteLine(Engine.quitRequested ? "[quit]" : "[end of input]");
		return 0;
	}

	// Every scene has a main camera; the Loader and RestartApp scenes have the objects their
	// code looks up.
	static void scene(string level) {
		GameObject camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<tk2dCamera>();
		if (level == "Loader") {
			new GameObject("Loader").AddComponent<Loader>();
			new GameObject("Background").AddComponent<tk2dSprite>();
			new GameObject("Pattern").AddComponent<tk2dSprite>();
		} else if (level == "RestartApp") {
			new GameObject("RestartApp").AddComponent<RestartApp>();
		}
	}

	static HashSet<GameObject> shown = new HashSet<GameObject>();

	// One frame; then the prefab copies that came or went (popups and the like) are named.
	static void frame() {
		Engine.frame();
		HashSet<GameObject> now = new HashSet<GameObject>();
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
			if (go.name.EndsWith("(Clone)")) now.Add(go);
		foreach (GameObject go in now) if (!shown.Contains(go)) Console.WriteLine("[+] " + go.name);
		foreach (GameObject go in shown) if (!now.Contains(go)) Console.WriteLine("[-] " + go.name);
		shown = now;
	}

	// The page gets a script that hands it the message; the message is what counts.
	static string toPage(string js) {
		const string call = "Unity.onMessageReceived(";
		int start = js.IndexOf(call);
		if (start < 0) return js;
		start += call.Length;
		return js.Substring(start, js.IndexOf(");", start) - start);
	}
}
