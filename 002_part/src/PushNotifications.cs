/*
 * Registers with GCM for push notifications. A successful registration builds a JSON message with
 * what "pushTokenSuccess", the token and os "android". The message is kept until a WebViewObject
 * exists, then sent to the page's JS, and "pushNotificationPopupComplete" is raised. A
 * registration error raises the same event and sends a rejected analytics event. GCM shows
 * notifications only while the app is paused and clears them on resume.
 */
using System;
using UnityEngine;
using SimpleJSON;

[Serializable]
public class PushNotifications : MonoBehaviour {
  public float pushNotificationTimeout;
  private float lastSavedTime;
  private bool waitingForToken = false;
  private string tokenString;

  private JSONClass pendingTokenMessage = null;
  private WebViewObject webViewObject;

  public virtual void register() {
    GCM.Initialize();
    GCM.SetErrorCallback(errorId => { EventManager.trigger("pushNotificationPopupComplete"); AnalyticsWrapper.sendEvent("pushPermission:ended:rejected"); });
    GCM.SetMessageCallback(table => Debug.Log("GCM message: " + table.ToString()));
    GCM.SetRegisteredCallback(onPushRegistrationSuccess);
    GCM.SetUnregisteredCallback(registrationId => Debug.Log("GCM unregistered, ID = " + registrationId));
    GCM.SetDeleteMessagesCallback(total => Debug.Log("GCM DeleteMessages " + total));

    // Running the resume path here turns off GCM's notification display and clears old
    // notifications while the app is in front.
    OnApplicationPause(false);

    GCM.Register(new String[] { "YOUR_GCM_SENDER_ID" });
    GCM.SetNotificationsSoundEnabled(false);

    // If the web view already exists, this sends now, but it does nothing until a token has
    // arrived; otherwise it waits for the web view to initialize.
    if (FindObjectOfType(typeof(WebViewObject))) sendPushTokenToJS();
    else EventManager.subscribe("webViewObjectInitialized", sendPushTokenToJS, this);
  }

  public virtual void sendPushTokenToJS() {
    webViewObject = (WebViewObject)FindObjectOfType(typeof(WebViewObject));

    // The message is sent at most once per registration, because it is cleared after sending.
    if (pendingTokenMessage != null) {
      webViewObject.sendToJS(pendingTokenMessage);
      pendingTokenMessage = null;

      EventManager.trigger("pushNotificationPopupComplete");
    }
  }

  public virtual void onPushRegistrationSuccess(string registrationId) {
    Debug.Log("onPushRegistrationSuccess");
    AnalyticsWrapper.sendEvent("pushPermission:ended:accepted");
    
    pendingTokenMessage = new JSONClass();
    pendingTokenMessage["what"] = new JSONData("pushTokenSuccess");
    pendingTokenMessage["data"]["pushToken"] = registrationId;
    pendingTokenMessage["data"]["os"] = new JSONData("android");

    // webViewObject is set only after sendPushTokenToJS has run, so before that the token waits
    // for the web view initialization event.
    if (webViewObject) sendPushTokenToJS();
  }

  public virtual void OnApplicationPause(bool isPaused) {
    // GCM displays notifications only while the app is paused.
    GCM.SetNotificationsEnabled(isPaused);
    if (!isPaused) GCM.ClearAllNotifications();
  }

  public virtual void setBadgeNumber(JSONNode messageObject) {}
}
