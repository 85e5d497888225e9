// Stand-in for the GCM (Google Cloud Messaging) push plug-in. Nothing reaches Google: each call is
// logged, and Register answers at once through the registered callback with a made-up
// registration id. No push message ever arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GCM {
	/// <summary>The made-up registration id Register answers with.</summary>
	public static string registrationId = "standin-gcm-registration-id";

	static Action<string> registered;

	public static void Initialize() {
		Debug.Log("GCM.Initialize");
	}

	public static void SetErrorCallback(Action<string> callback) {
		Debug.Log("GCM.SetErrorCallback");
	}

	public static void SetMessageCallback(Action<Dictionary<string, object>> callback) {
		Debug.Log("GCM.SetMessageCallback");
	}

	public static void SetRegisteredCallback(Action<string> callback) {
		Debug.Log("GCM.SetRegisteredCallback");
		registered = callback;
	}

	public static void SetUnregisteredCallback(Action<string> callback) {
		Debug.Log("GCM.SetUnregisteredCallback");
	}

	public static void SetDeleteMessagesCallback(Action<int> callback) {
		Debug.Log("GCM.SetDeleteMessagesCallback");
	}

	public static void Register(string[] senderIds) {
		Debug.Log("GCM.Register " + string.Join(", ", senderIds));
		if (registered != null) registered(registrationId);
	}

	public static void SetNotificationsSoundEnabled(bool enabled) {
		Debug.Log("GCM.SetNotificationsSoundEnabled " + enabled);
	}

	public static void SetNotificationsEnabled(bool enabled) {
		Debug.Log("GCM.SetNotificationsEnabled " + enabled);
	}

	public static void ClearAllNotifications() {
		Debug.Log("GCM.ClearAllNotifications");
	}
}
