/*
 * Drives the connect screen through EventManager events. Start wires up login success and failure,
 * popup closing, skip and the back button, then enables the connect button. A click disables the
 * button and asks the FacebookConnector to log in. On failure the phase is recorded, and closing
 * the failure popup re-enables the button. A success, or the first skip, requests the
 * RequestPushPermission level; a skip after an earlier stored skip fires a cancel event instead.
 * Every skip that gets past the guard clauses writes "false" under the facebookConnected key.
 */
using System;
using Boo.Lang.Runtime;
using Holoville.HOTween;
using SimpleJSON;
using UnityEngine;

[Serializable]
public class FacebookConnectScreen : MonoBehaviour
{
    private FBConnectButton fbConnectButton;

    private FacebookConnector fbManager;

    /// <summary>
    /// Set by the first skip that loads the next screen, so repeated skip or back presses do not
    /// request the connection or the level a second time.
    /// </summary>
    private bool guestUserIdRequested;

    public virtual void Start()
    {
        fbConnectButton = (FBConnectButton)UnityEngine.Object.FindObjectOfType(typeof(FBConnectButton));
        fbManager = (FacebookConnector)UnityEngine.Object.FindObjectOfType(typeof(FacebookConnector));
        EventManager.subscribe("FBLoginFailed", new CallableAction(onFBLoginFailed), this);
        EventManager.subscribe("FBLoginSuccess", new CallableAction(onFBLoginSuccess), this);
        EventManager.subscribe("fbFailurePopupDestroyed", new CallableAction(onPopupClosed), this);
        EventManager.subscribe("skipFacebookButton", new CallableAction(onSkipButtonClick), this);
        EventManager.subscribe("hardBackButtonPressed", new CallableAction(onSkipButtonClick), this);
        fbConnectButton.setEnabled(true);
        AnalyticsWrapper.sendEvent("fbConnect:enter", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
    }

    public virtual void onSkipButtonClick()
    {
        // While a web view is visible, skip and back presses are ignored completely, with no
        // analytics event and no stored flag.
        if (WebViewObject.isViewVisible())
        {
            return;
        }
        Debug.Log("onSkipButtonClick");
        AnalyticsWrapper.sendEvent("<levelPrefix>:canceled", JSON.Parse("{\"sendToServer\": true}").AsObject);
        // A stored "false" means login was skipped on an earlier visit, so this is a later attempt;
        // the cancel event fires instead of loading the next screen.
        if (!guestUserIdRequested && PlayerPrefs.HasKey("facebookConnected") && PlayerPrefs.GetString("facebookConnected") == "false")
        {
            EventManager.trigger("onLateFacebookConnectCanceled");
        }
        else
        {
            if (guestUserIdRequested)
            {
                // A repeated press after the level request leaves here, before the stored flag and
                // the skip analytics are written again.
                return;
            }
            guestUserIdRequested = true;
            FlowManager.requestConnection();
            AnalyticsWrapper.sendEvent("fbConnect:done", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
            EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("RequestPushPermission"));
        }
        // Reached from both the cancel branch and the first guest branch, so both of them record
        // the skip.
        PlayerPrefs.SetString("facebookConnected", "false");
        PlayerPrefs.Save();
        AnalyticsWrapper.sendEvent("fbConnect:ended:skip");
        FlowManager.setScreenPhase("skipped");
    }

    public virtual void onConnectButtonClick()
    {
        Debug.Log("onConnectButtonClick");
        FlowManager.setScreenPhase("clicked");
        fbConnectButton.setEnabled(false);
        if (fbManager)
        {
            fbManager.login();
        }
        else
        {
            Debug.LogError("Trying to connect to facebook but there is no FacebookConnector");
        }
    }

    public virtual void onFBLoginSuccess()
    {
        FlowManager.setScreenPhase("success");
        // After an earlier skip, a successful login only makes the web view visible. It skips the
        // completion analytics and the level load.
        if (PlayerPrefs.HasKey("facebookConnected") && PlayerPrefs.GetString("facebookConnected") == "false")
        {
            WebViewObject.setViewVisibility(true);
            return;
        }
        AnalyticsWrapper.sendEvent("fbConnect:ended:accepted", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
        AnalyticsWrapper.sendEvent("fbConnect:done", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
        EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("RequestPushPermission"));
    }

    public virtual void onFBLoginFailed()
    {
        FlowManager.setScreenPhase("failed");
        Debug.Log("fbScreen.onFBLoginFailed");
        AnalyticsWrapper.sendEvent("fbConnect:ended:rejected");
    }

    public virtual void onPopupClosed()
    {
        fbConnectButton.setEnabled(true);
    }

    public virtual void Main()
    {
    }
}
