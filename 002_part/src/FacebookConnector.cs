/*
 * Connects the game to Facebook on Android. It logs in through the plugin, gets the current user's
 * id and demographics with a graph request, and hands the token and id to the web view's script
 * through FlowManager. Start subscribes to game events through EventManager and to the plugin's
 * static events; OnDestroy removes only the plugin handlers. timeToWaitForFb is shared by Update,
 * getMyUserId and sendFbCredentialsToJS: while it is positive a graph request is pending,
 * credentials are held back, and when it runs out the request is sent again. It also handles
 * invite and share results and keeps per-user UserData children used to show profile pictures.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using SimpleJSON;
using Prime31;

[System.Serializable]
public class FacebookConnector : MonoBehaviour {
	public string lastShareType;
	public JSONArray friendList;
	private WebViewObject webViewObject;
	private Config config;
	/// <summary>
	/// Countdown in seconds for the pending "me" graph request; zero means no request is pending or
	/// its answer has already been handled.
	/// </summary>
	private float timeToWaitForFb = 0;
	private string fbToken;
	private string fbUserId;
	/// <summary>
	/// Set on login success; login() uses it to tell a session it already handled from one it must
	/// treat as a new login.
	/// </summary>
	private bool authenticated = false;
	
	public void Start() {
		config = (Config)FindObjectOfType(typeof(Config));
		FacebookAndroid.init(true);
		if (config.webviewEnabled)
			Instantiate(Resources.Load("WebView") as GameObject);

		// EventCallback adapts each lambda to ICallable; for the message-carrying events args[0]
		// is cast to JSONNode.
		EventManager.subscribe("loggedInPlayerNumber", new EventCallback(args => setLoggedInPlayerNumber((JSONNode)args[0])), this);
		EventManager.subscribe("inviteFriend", new EventCallback(args => onInviteFriends()), this);
		EventManager.subscribe("fbCredentialsPlease", new EventCallback(args => sendFbCredentialsToJS()), this);
		EventManager.subscribe("badFbToken", new EventCallback(args => onBadFbToken()), this);
		EventManager.subscribe("webViewObjectInitialized", new EventCallback(args => onWebViewObjectInitialized()), this);
		EventManager.subscribe("friendList", new EventCallback(args => setFriendList((JSONNode)args[0])), this);
		EventManager.subscribe("InviteSuggestionAccepted", new EventCallback(args => onInviteFriends()), this);

		// These plugin events are static, so OnDestroy removes exactly these handlers to stop a
		// destroyed connector from being called.
		FacebookManager.sessionOpenedEvent += onFbLoginSuccess;
		FacebookManager.loginFailedEvent += onFbLoginFailureEvent;
		FacebookManager.dialogCompletedWithUrlEvent += onFbDialogSuccess;
		FacebookManager.dialogFailedEvent += onFbDialogFail;
		FacebookManager.shareDialogSucceededEvent += onShareSuccess;
		FacebookManager.shareDialogFailedEvent += onShareFailed;
	}

	public new void onShareSuccess(Dictionary<string, object> response) {
		Debug.Log("share success");
		string completionGesture = null;
		foreach (string key in response.Keys) {
			Debug.Log("response[" + key + "] = " + response[key]);
		}
		// A gesture is taken only when DID_COMPLETE is present and true and a gesture key exists;
		// every other response is reported as "unknown".
		if (response.ContainsKey("com.facebook.platform.extra.DID_COMPLETE") && (bool)response["com.facebook.platform.extra.DID_COMPLETE"] == true && response.ContainsKey("com.facebook.platform.extra.COMPLETION_GESTURE")) {
			completionGesture = (string)response["com.facebook.platform.extra.COMPLETION_GESTURE"];
		} else {
			completionGesture = "unknown";
		}
		// Analytics are sent only when a share type was recorded, but shareCompleted is triggered
		// in every case.
		if (!string.IsNullOrEmpty(lastShareType)) AnalyticsWrapper.sendEvent("<levelPrefix>:"+lastShareType+"Share:"+completionGesture, JSON.Parse("{\"sendToServer\": true}").AsObject);
		EventManager.trigger("shareCompleted", new UnityScript.Lang.Array(completionGesture));
	}

	public new void onShareFailed(P31Error error) {
		Debug.LogError(error);
		JSONClass options = JSON.Parse("{\"sendToServer\": true}").AsObject;
		options["error"] = error.ToString();
		if (!string.IsNullOrEmpty(lastShareType)) AnalyticsWrapper.sendEvent(lastShareType+"Share:failed", options);
		EventManager.trigger("shareCompleted", new UnityScript.Lang.Array("failed"));
	}
	
	public new void OnDestroy() {
		FacebookManager.sessionOpenedEvent -= onFbLoginSuccess;
		FacebookManager.loginFailedEvent -= onFbLoginFailureEvent;	
		FacebookManager.dialogCompletedWithUrlEvent -= onFbDialogSuccess;
		FacebookManager.dialogFailedEvent -= onFbDialogFail;
		FacebookManager.shareDialogSucceededEvent -= onShareSuccess;
		FacebookManager.shareDialogFailedEvent -= onShareFailed;
	}

	public new void login() {
		if (FacebookAndroid.isSessionValid()) {
			Debug.Log("isSessionValid returned true");
			// An authenticated session only resends credentials; otherwise the full success path
			// runs and fetches the token and user id.
			if (authenticated) sendFbCredentialsToJS();  // we got a session from resume?
			else onFbLoginSuccess();  // it was from resume so it might be new
		} else {
			Debug.Log("isSessionValid returned false");
			FacebookAndroid.login();
		}
	}
	
	public void Update() {
		// Example: getMyUserId sets 5; if no callback clears it, about 5 seconds of frames bring
		// it to zero or below and the request is sent again, which sets it back to 5.
		if (timeToWaitForFb > 0) {
			timeToWaitForFb -= Time.deltaTime;
			if (timeToWaitForFb <= 0) {
				getMyUserId();
			}
		}
	}
	
	public new void onFbLoginSuccess() {	// also called by login() if already logged in
		Debug.Log("FB login success");
		authenticated = true;
		// The token is read before getMyUserId so that sendFbCredentialsToJS, called from the
		// graph callback, already has it.
		fbToken = FacebookAndroid.getAccessToken();
		getMyUserId();
		EventManager.trigger("FBLoginSuccess");
		PlayerPrefs.SetString("facebookConnected", "true");
		PlayerPrefs.Save();
	}
	
	public new void logout() {
		FacebookAndroid.logout();
	}

	public new void onBadFbToken() {
		Debug.Log("bad FB token = " + fbToken);
		logout();
		// Logging out before logging in forces a new session and so a new token.
		FacebookAndroid.login();
	}
	
	public new void onWebViewObjectInitialized() {
		webViewObject = (WebViewObject)FindObjectOfType(typeof(WebViewObject));
		// Credentials go out here only if the user id is already known; otherwise the graph
		// callback sends them once webViewObject is set.
		if (!string.IsNullOrEmpty(fbUserId)) sendFbCredentialsToJS();	// send login to server in case we already were logged-in and got it before webview init
	}
	
	public new void setFriendList(JSONNode messageObject) {
		friendList = messageObject["data"].AsArray;
	}
	
	public new bool isFriend(string userId) {
		if (friendList != null) {
			foreach (JSONNode friend in friendList) {
				// Matches when an entry's string Value equals userId exactly; with no friend list
				// yet the answer is false.
				if (friend.Value == userId) return true;
			}
		}
		return false;
	}
	
	public virtual void getMyUserId() {
		// Setting the countdown before sending holds back sendFbCredentialsToJS and arms the retry
		// in Update.
		timeToWaitForFb = 5;	// this is here in case the callback is not called (may not happen because of apparent bug where tokens is available but not loaded https://forums.facebook.com/#!/note.php?note_id=10151472435979628)
		 Debug.Log("sending FB graph request");
		Facebook.instance.graphRequest("me?fields=id,age_range,locale,gender", (response, result) => {
			Dictionary<string, object> data = result as Dictionary<string, object>;
			Debug.Log("FB graph response = " + response);
			// A countdown of zero means an answer for this request was already handled, so any
			// later callback is ignored.
			if (timeToWaitForFb == 0) return;   // we already gotten a callback, but they do that after direct callback and set data to NULL if any error
			// A response text starting with "400" is treated as a rejected token and triggers
			// logout and a new login.
			if (!string.IsNullOrEmpty(response) && response.Substring(0, 3).Equals("400")) {
				Debug.Log("Bad request, need to re-authenticate");
				timeToWaitForFb = 0;
				onBadFbToken();
			} else if (data == null) {
				Debug.LogError("Facebook response has no data, assuming token invalid");
				onBadFbToken();
			} else {
				timeToWaitForFb = 0;
				fbUserId = (string)data["id"];
				Debug.Log("getMyUserId: this.fbUserId = " + fbUserId);
				// The listed ids set the superUser flag and remove the analytics tracker object;
				// any other id deletes the key so the flag does not carry over from an earlier
				// user.
				if (fbUserId == "100000000000001" || fbUserId == "100000000000002" || fbUserId == "100000000000003" || fbUserId == "100000000000004" || fbUserId == "100000000000005") {		// developers' fb ids
					PlayerPrefs.SetInt("superUser", 1);
					GA_SystemTracker GA_trackerObject = (GA_SystemTracker)FindObjectOfType(typeof(GA_SystemTracker));
					if (GA_trackerObject) Destroy(GA_trackerObject.gameObject);
					Debug.Log("We're a superUser");
				} else {
					PlayerPrefs.DeleteKey("superUser");
					Debug.Log("We're NOT a superUser");
				}
				JSONClass demoGroup = new JSONClass();
				demoGroup["gender"] = new JSONData(data["gender"].ToString());
				Dictionary<string, object> age_range = data["age_range"] as Dictionary<string, object>;	// well, we get an error if this is not a Dictionary, but we're killing off FB anyway
				// The age range is stored as "over" plus its minimum, e.g. a min of 18 gives
				// "over18".
				demoGroup["age_range"] = new JSONData("over"+age_range["min"]);
				demoGroup["locale"] = new JSONData(data["locale"].ToString());
				AnalyticsWrapper.setDemoGroup(demoGroup);
				AnalyticsWrapper.sendEvent("activation:facebookConnect");
				// The current appearance is copied to this user's key only the first time, so an
				// existing per-user appearance is kept.
				if (!PlayerPrefs.HasKey("appearanceForUser"+fbUserId)) PlayerPrefs.SetString("appearanceForUser"+fbUserId, PlayerPrefs.GetString("myMoonsterAppearance"));
				if (webViewObject != null) sendFbCredentialsToJS();
			}
		});
	}
	
	/// <summary>
	/// UserData objects are children of this connector named by user id, so Find works as a cache
	/// and the first request for an id creates one; null or empty ids return null.
	/// </summary>
	public virtual UserData getUserDataById(string fbUserId) {
		if (fbUserId == null || fbUserId == string.Empty) return null;
		Transform userDataTransform = transform.Find(fbUserId);
		if (userDataTransform == null) {
			return initUserData(fbUserId);
		} else {
			return userDataTransform.GetComponent(typeof(UserData)) as UserData;
		}
	}
	
	public virtual UserData initUserData(string fbUserId) {
		// The name is set so that later transform.Find calls locate this child by user id.
		UserData userData = (Instantiate(Resources.Load("UserData") as GameObject) as GameObject).GetComponent(typeof(UserData)) as UserData;
		userData.name = fbUserId;
		userData.transform.parent = transform;
		userData.setFbUserId(fbUserId);
		return userData;
	}
	
	public virtual IEnumerator getUserName(string fbUserId, System.Delegate callback) {
		// Wraps a plain delegate in CallableHandler so both overloads share one implementation.
		return getUserName(fbUserId, new CallableHandler(callback));
	}
	
	public virtual IEnumerator getUserName(string fbUserId, ICallable callback) {
		if (fbUserId == null) yield break;
		Debug.Log("getting username for fbUserId = " + fbUserId);
		WWW www;
		// Uses the plugin's current access token rather than the stored fbToken.
		www = new WWW("https://graph.facebook.com/"+fbUserId+"?access_token="+FacebookAndroid.getAccessToken());
		yield return www;
		if (!string.IsNullOrEmpty(www.error)) Debug.LogWarning(www.error);  // since we use fallback this is not necessarily an error
		JSONNode fbResponse = JSON.Parse(www.text);
		// The callback always gets one JSONNode: the real response when it has first_name,
		// otherwise a fallback with my_id and first_name "Unknown", so callers get a value even
		// after a network error.
		if (fbResponse != null && fbResponse["first_name"] != null) {
			Debug.Log("getUserName BTW, fbResponse text = "+fbResponse.ToString());
			callback.Call(new object[] { fbResponse });
		} else {
			callback.Call(new object[] { JSON.Parse("{\"my_id\": \""+fbUserId+"\", \"first_name\": \"Unknown\"}") });
		}
	}

	public virtual void sendFbCredentialsToJS() {
		// While a graph request is pending nothing is sent; that request's callback sends the
		// credentials once it succeeds, if webViewObject is set.
		if (timeToWaitForFb > 0) {
			Debug.Log("FB request in progress, don't send FB credentials to JS yet");
		} else {
			JSONClass messageObject = new JSONClass();
			messageObject["what"] = "fbLoginSuccess";
			// Without a token the message is still sent, just with no data part.
			if (fbToken != null) {
				messageObject["data"]["fbToken"] = fbToken;
				if (fbUserId != null) messageObject["data"]["fbUserId"] = fbUserId;
			} else {
				Debug.LogError("Trying to sendFbCredentialsToJS but have no fbToken");
			}
			FlowManager.requestConnection(messageObject);
		}
	}
	
	public new void onFbLoginFailure() {
		Debug.Log("FB Login failed");
		// connectionLost is raised only when the firstFacebookConnect key exists; FBLoginFailed is
		// raised always.
		if (PlayerPrefs.HasKey("firstFacebookConnect")) EventManager.trigger("connectionLost");
		EventManager.trigger("FBLoginFailed");
	}

	private void onFbLoginFailureEvent(P31Error error) {
		onFbLoginFailure();
	}

	public new void onInviteFriends() {
		Debug.Log("onInviteFriend");
		Dictionary<string,string> param = new Dictionary<string,string>();
		param.Add("message", "Let's play Loonies!");
		param.Add("title", "Invite your friends to play");
		// When no reward is pending, the invite reward from economy settings is set so a later
		// dialog success can pay it per invitee.
		if (config.pendingReward == 0 || config.pendingReward == null) config.pendingReward = config.economySettings["inviteReward"].AsInt;	// for InviteSuggestionDenied event
		FacebookAndroid.showDialog("apprequests", param);
	}
		
	public new void onFbDialogSuccess(string response) {
		Debug.Log("FB dialog success, response = " + response);
		JSONArray inviteeList = new JSONArray();
		// Example: "request=9&to%5B0%5D=111&to%5B1%5D=222" gives inviteeList ["111","222"]; only
		// pairs whose key starts with "to%" are kept.
		foreach (string arg in response.Split(new char[] { '&' })) {
			string[] pair = arg.Split(new char[] { '=' });
			if (pair[0].StartsWith("to%")) inviteeList.Add(pair[1]);
		}
		Debug.Log("inviteeList = "+inviteeList.ToString());
		int inviteCount = inviteeList.Count;
		// With no invitees nothing is paid or sent, and any pending reward stays set.
		if (inviteCount == 0) return;
		int inviteReward = 0;
		// Example: a pending reward of 10 with 2 invitees pays 20, animated through the profile
		// bar if one exists, else awarded directly; the reset stops it being paid twice.
		if (config.pendingReward != 0) {
			inviteReward = inviteCount * config.pendingReward;
			UserProfileBar userProfileBar = FindObjectOfType(typeof(UserProfileBar)) as UserProfileBar;
			if (userProfileBar) userProfileBar.animateCurrency(config.pendingReward * inviteCount);
			else CurrencyManager.award(inviteReward);
			config.pendingReward = 0;
		}
		JSONClass messageObject = new JSONClass();
		messageObject["what"] = new JSONData("viralInvitations");
		messageObject["inviteeIds"] = inviteeList;
		WebViewObject.send("relayToServer", messageObject);
	}
	
	public new void onFbDialogFail(P31Error error) {
		string fbDialogFailedMessage = error.ToString();
		Debug.Log("FB dialog failed, response = " + fbDialogFailedMessage);
		JSONClass messageObject = new JSONClass();
		messageObject["what"] = "fbInviteFail";
		messageObject["data"]["error"] = fbDialogFailedMessage;
		Debug.Log("sending to JS: fbInviteFailMessage");
		// Unlike a successful invite, the failure goes to the web view's script and is not relayed
		// to the server.
		WebViewObject.send(messageObject);
	}

	public new void setLoggedInPlayerNumber(JSONNode messageObject) {
		config.loggedInPlayerNumber = messageObject["data"].AsInt;
	}
	
	public virtual IEnumerator displayPlayerImage(string fbUserId, Transform placeHolder, Vector3 scale, PlayerHud playerHud) {
		if (fbUserId == string.Empty) {
			Debug.LogError("displayPlayerImage: empty id");
			yield break;
		}
		// This cached UserData is the one whose textureLoaded flag is polled below.
		UserData template = getUserDataById(fbUserId);
		// clean up first
		foreach (Component child in placeHolder.transform.GetComponentsInChildren(typeof(tk2dSprite))) {
			// Old images are removed only when there is no HUD (the placeholder's own sprite, not the
			// placeholder). With a HUD, children already in the placeholder stay.
			if (playerHud == null) Destroy(child.transform == placeHolder ? (Object)child : child.gameObject);
		}
		float waitTime = 0;
		// Polls once per frame and gives up without showing anything after more than 15 seconds of
		// accumulated frame time.
		while(!template.textureLoaded) {
			yield return null;
			waitTime += Time.deltaTime;
			if (waitTime > 15) {
				Debug.LogWarning("texture not loaded after 15 seconds, fbUserId = "+fbUserId);
				yield break;
			}
		}
		// A clone is shown so the cached child stays under the connector for later use.
		UserData newPlayerImage = Instantiate(getUserDataById(fbUserId)) as UserData;
		newPlayerImage.transform.parent = placeHolder;
		// A local z of -1 places the image in front of the placeholder.
		newPlayerImage.transform.localPosition = new Vector3(0, 0, -1);
		newPlayerImage.transform.rotation = Quaternion.identity;
		newPlayerImage.gameObject.layer = newPlayerImage.transform.parent.gameObject.layer;
		if (playerHud) {
			// With a HUD, the image follows the HUD's object through TrackingHud, and its world z
			// is set to 0.
			playerHud.placeHolderTrackingHud = newPlayerImage.gameObject.AddComponent(typeof(TrackingHud)) as TrackingHud;
			playerHud.placeHolderTrackingHud.initialSize = new Vector3(0.82f, 0.82f, 1f);
			playerHud.placeHolderTrackingHud.setTrackedObject(playerHud.gameObject);
			float trackingOffsetZ = 0;
			Vector3 tempPos = newPlayerImage.transform.position;
			tempPos.z = trackingOffsetZ;
			newPlayerImage.transform.position = tempPos;
		}
		(newPlayerImage.GetComponent(typeof(tk2dSprite)) as tk2dSprite).scale = scale;
	}

	/// <summary>
	/// Lets a plain Action be passed where EventManager expects an ICallable; Call always returns
	/// null.
	/// </summary>
	private sealed class EventCallback : ICallable {
		private readonly System.Action<object[]> handler;

		public EventCallback(System.Action<object[]> handler) {
			this.handler = handler;
		}

		public object Call(object[] args) {
			handler(args);
			return null;
		}
	}
}
