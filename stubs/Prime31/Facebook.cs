// Stand-in for Prime31's Facebook (Graph API requests). Nothing reaches Facebook: a "me" request
// made with an open session answers, on a later frame, with the made-up user of FacebookAndroid;
// any other request answers with an error text and no result.
using System;
using System.Collections.Generic;

namespace Prime31 {
	public class Facebook {
		public static readonly Facebook instance = new Facebook();

		/// <summary>Calls completionHandler(error, result): error is null on success.</summary>
		public void graphRequest(string graphPath, Action<string, object> completionHandler) {
			UnityEngine.Debug.Log("Facebook.graphRequest " + graphPath);
			bool session = FacebookAndroid.isSessionValid();
			P31Answers.later(() => {
				if (!session) {
					completionHandler("400 Bad Request: no open session", null);
				} else if (graphPath == "me" || graphPath.StartsWith("me?")) {
					completionHandler(null, me());
				} else {
					completionHandler("404 Not Found: " + graphPath, null);
				}
			});
		}

		static Dictionary<string, object> me() {
			Dictionary<string, object> ageRange = new Dictionary<string, object>();
			ageRange["min"] = 21;
			Dictionary<string, object> user = new Dictionary<string, object>();
			user["id"] = FacebookAndroid.userId;
			user["gender"] = "female";
			user["locale"] = "en_US";
			user["age_range"] = ageRange;
			return user;
		}
	}
}
