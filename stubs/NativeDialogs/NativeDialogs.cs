// Stand-in for the NativeDialogs plug-in (the device's native message boxes). A shown dialog is
// logged and stays open until the host or a test presses one of its buttons with answer(name),
// which closes it and calls its callback with that button's name. A dialog shown while another is
// open goes on top of it; answer() and the fields below are about the top one.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeDialogs : MonoBehaviour {
	class Dialog {
		public string title;
		public string message;
		public string[] buttons;
		public Action<string> callback;
	}

	static NativeDialogs instance;
	List<Dialog> open = new List<Dialog>();

	/// <summary>The scene's NativeDialogs, made (and kept across level loads) if there is none.</summary>
	public static NativeDialogs Instance {
		get {
			if (!instance) instance = (NativeDialogs)FindObjectOfType(typeof(NativeDialogs));
			if (!instance) {
				GameObject go = new GameObject("NativeDialogs");
				instance = (NativeDialogs)go.AddComponent(typeof(NativeDialogs));
				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}

	public void Awake() {
		if (!instance) instance = this;
	}

	public void ShowMessageBox(string title, string message, string[] buttons, bool cancelable, Action<string> callback) {
		Dialog dialog = new Dialog();
		dialog.title = title;
		dialog.message = message;
		dialog.buttons = (string[])buttons.Clone();
		dialog.callback = callback;
		open.Add(dialog);
		Debug.Log("NativeDialogs: \"" + title + "\" \"" + message + "\" [" + string.Join(", ", buttons) + "]");
	}

	/// <summary>Whether a dialog is open.</summary>
	public bool isOpen {
		get { return open.Count > 0; }
	}

	/// <summary>The open dialog's title, message and button names; null and empty when none is open.</summary>
	public string title {
		get { return isOpen ? top.title : null; }
	}

	public string message {
		get { return isOpen ? top.message : null; }
	}

	public string[] buttons {
		get { return isOpen ? (string[])top.buttons.Clone() : new string[0]; }
	}

	/// <summary>
	/// The device's user presses the open dialog's button of that name: the dialog closes and its
	/// callback gets the name. False (and nothing happens) if no open dialog has that button.
	/// </summary>
	public bool answer(string buttonName) {
		if (!isOpen || Array.IndexOf(top.buttons, buttonName) < 0) {
			Debug.LogWarning("NativeDialogs: no open dialog has a button \"" + buttonName + "\"");
			return false;
		}
		Dialog dialog = top;
		open.Remove(dialog);
		Debug.Log("NativeDialogs: pressed \"" + buttonName + "\"");
		if (dialog.callback != null) dialog.callback(buttonName);
		return true;
	}

	Dialog top {
		get { return open[open.Count - 1]; }
	}
}
