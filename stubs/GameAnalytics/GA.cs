// Stand-in for the GameAnalytics Unity SDK's GA.API: nothing is sent anywhere, each event is only
// logged in one line.
using UnityEngine;

public static class GA {
	public static class API {
		public static class Design {
			public static void NewEvent(string eventName) {
				Debug.Log("GA design event: " + eventName);
			}

			public static void NewEvent(string eventName, float value) {
				Debug.Log("GA design event: " + eventName + " = " + value);
			}
		}

		public static class Error {
			public static void NewEvent(GA_Error.SeverityType severity, string message) {
				Debug.Log("GA error event: " + severity + ": " + message);
			}
		}

		public static class Business {
			public static void NewEvent(string eventName, string currency, int amount) {
				Debug.Log("GA business event: " + eventName + " " + amount + " " + currency);
			}
		}
	}
}
