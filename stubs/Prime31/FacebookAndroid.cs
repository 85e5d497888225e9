// Stand-in for Prime31's FacebookAndroid plug-in (the Facebook SDK on Android). Nothing reaches
// Facebook: each call answers on a later frame through the FacebookManager events, as the device
// would. Login succeeds with a made-up token and user id unless a test sets nextLoginFails; the
// invite dialog completes with no recipients and the share dialog reports "cancel" unless a test
// says otherwise.
using System.Collections.Generic;
using UnityEngine;
using Prime31;

public static class FacebookAndroid {
	/// <summary>Made-up session the stand-in login opens; tests may change them.</summary>
	public static string accessToken = "standin-facebook-access-token";
	public static string userId = "100000000000099";
	/// <summary>Test only: the next login fails through FacebookManager.loginFailedEvent.</summary>
	public static bool nextLoginFails;
	/// <summary>Test only: the next share dialog completes with the gesture "post".</summary>
	public static bool nextSharePosts;
	/// <summary>Test only: the URL the next showDialog completes with, e.g. "request=1&amp;to%5B0%5D=42".</summary>
	public static string nextDialogUrl;

	static bool sessionOpen;

	public static void init(bool printDebug) {
		Debug.Log("FacebookAndroid.init");
	}

	public static bool isSessionValid() {
		return sessionOpen;
	}

	public static string getAccessToken() {
		return sessionOpen ? accessToken : string.Empty;
	}

	public static void login() {
		bool fails = nextLoginFails;
		nextLoginFails = false;
		Debug.Log("FacebookAndroid.login" + (fails ? " (will fail)" : string.Empty));
		P31Answers.later(() => {
			if (fails) {
				sessionOpen = false;
				FacebookManager.loginFailed(new P31Error("login failed"));
			} else {
				sessionOpen = true;
				FacebookManager.sessionOpened();
			}
		});
	}

	public static void logout() {
		Debug.Log("FacebookAndroid.logout");
		sessionOpen = false;
	}

	public static void showDialog(string dialogType, Dictionary<string, string> parameters) {
		string url = nextDialogUrl ?? string.Empty;
		nextDialogUrl = null;
		bool session = sessionOpen;
		Debug.Log("FacebookAndroid.showDialog " + dialogType + (session ? string.Empty : ", no session"));
		P31Answers.later(() => {
			if (session) FacebookManager.dialogCompletedWithUrl(url);
			else FacebookManager.dialogFailed(new P31Error("no open session"));
		});
	}

	public static void showFacebookShareDialog(Dictionary<string, object> parameters) {
		string gesture = nextSharePosts ? "post" : "cancel";
		nextSharePosts = false;
		bool session = sessionOpen;
		Debug.Log("FacebookAndroid.showFacebookShareDialog" + (session ? ", answers " + gesture : ", no session"));
		P31Answers.later(() => {
			if (!session) {
				FacebookManager.shareDialogFailed(new P31Error("no open session"));
				return;
			}
			Dictionary<string, object> response = new Dictionary<string, object>();
			response["com.facebook.platform.extra.DID_COMPLETE"] = true;
			response["com.facebook.platform.extra.COMPLETION_GESTURE"] = gesture;
			FacebookManager.shareDialogSucceeded(response);
		});
	}
}
