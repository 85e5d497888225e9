/*
 * Shows messages in two ways. showMessage opens a native dialog with a single OK button that runs
 * the callback. OnGUI takes messageWithCb entries from a static queue and shows one at a time in
 * an immediate-mode window. It also keeps a list of "key: value" lines that watch updates through
 * the "watch" event.
 */
using System;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class MessageHelper : MonoBehaviour {
	public virtual void Start() {}

	public static void watch(string key, string value) {
		EventManager.trigger("watch", new UnityScript.Lang.Array(key, value));
	}

	/// <summary>
	/// Entries are matched by the "key: " prefix, so watching "fps" with 30 and then 60 leaves the
	/// single line "fps: 60".
	/// </summary>
	public virtual void onWatch(string key, string value) {
		int i = 0;
		for (; i < watchList.Count; ++i) {
			if (watchList[i].StartsWith(key + ": ")) {
				watchList[i] = key + ": " + value;
				return;
			}
		}
		watchList.Add(key + ": " + value);
	}

	public static void showMessage(string message) {
		// A no-op callback lets callers skip passing one.
		showMessage(message, new ActionCallable(MessageHelper.noOp));
	}

	public static void showMessage(string message, Boo.Lang.ICallable callback) {
		NativeDialogs.Instance.ShowMessageBox(string.Empty, message, new string[] {
			"OK"
		}, false, (string buttonName) => callback.Call(new object[0]));
	}

	public Rect windowRect = default(Rect);
	public List<String> watchList = new List<string>();
	private messageWithCb currentMessage;
	[System.NonSerialized]
	private static UnityScript.Lang.Array activeMessages = new UnityScript.Lang.Array();

	public virtual void OnGUI() {
		// A new message is taken from the queue only when nothing is being shown.
		if (null == currentMessage || currentMessage.text == null)
		{
			if (activeMessages.length > 0)
			{
				object nextMessage = activeMessages.Shift();
				// Queue entries that are not already messageWithCb are converted at runtime.
				this.currentMessage = (messageWithCb)(!(nextMessage is messageWithCb) ? (RuntimeServices.Coerce(nextMessage, typeof(messageWithCb))) : nextMessage);
			}
		}
		if (null != currentMessage && currentMessage.text != null)
		{
			// Empty text means no window is shown. The callback runs at once, any exception it
			// throws is ignored, and the next queued message can be taken on the next GUI pass.
			if (currentMessage.text == string.Empty)
			{
				try
				{
					currentMessage.callback.Call(new object[0]);
				}
				catch
				{
				}
				currentMessage = null;
			}
			else
			{
				// Window id 1 at the fixed windowRect. Pressing OK runs the callback and clears
				// the message, which frees the slot for the next entry in the queue.
				GUILayout.Window(1, windowRect, delegate(int winId)
				{
					if (GUILayout.Button("OK"))
					{
						currentMessage.callback.Call(new object[0]);
						currentMessage = null;
					}
				}
				, currentMessage.text);
			}
		}
	}

	internal static void noOp() {}
}

[System.Serializable]
public class messageWithCb {
	public messageWithCb(string message, Boo.Lang.ICallable _callback) {
		text = message;
		callback = _callback;
	}

	public string text;
	public Boo.Lang.ICallable callback;
}
