/*
 * Runs the push-permission screen. Awake hides the allow and reject buttons. Start colors the sign
 * from the stored appearance and subscribes to the reject, allow, popup-complete and back-button
 * events. Reject hides the choice buttons, stores a rejected flag and finishes the screen at once.
 * Allow hides the continue button, clears that flag and registers for push after a delay.
 * onScreenDone opens the session list the first time the screen finishes; on later finishes it
 * deselects the session instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using Holoville.HOTween;
using SimpleJSON;
using UnityEngine;

[Serializable]
public class RequestPushPermissionScreen : MonoBehaviour
{
    public float delayToPushNotificationPopup;

    private MoonsterAppearance moonsterAppearance;

    private tk2dBaseSprite sign;

    private PushNotifications pushNotificationManager;

    private GameObject continueButton;

    private GameObject allowButton;

    private GameObject rejectButton;

    public RequestPushPermissionScreen()
    {
    }

    public virtual void Awake()
    {
        continueButton = GameObject.Find("ContinueButton");
        allowButton = GameObject.Find("AllowButton");
        rejectButton = GameObject.Find("RejectButton");
        allowButton.gameObject.SetActive(false);
        rejectButton.gameObject.SetActive(false);
    }

    public virtual void Start()
    {
        moonsterAppearance = (MoonsterAppearance)UnityEngine.Object.FindObjectOfType(typeof(MoonsterAppearance));
        sign = (tk2dBaseSprite)GameObject.Find("Sign").GetComponent(typeof(tk2dBaseSprite));
        pushNotificationManager = (PushNotifications)UnityEngine.Object.FindObjectOfType(typeof(PushNotifications));
        // Parses the JSON stored under myMoonsterAppearance. The sign color on the next line is
        // read from the loaded appearance, so the load must come first.
        moonsterAppearance.load(JSON.Parse(PlayerPrefs.GetString("myMoonsterAppearance")));
        sign.color = (Color)moonsterAppearance.primaryBodyColor;
        EventManager.subscribe("pushNotificationUserReject", new CallableAction(onPushNotificationUserReject), this);
        EventManager.subscribe("pushNotificationUserAllow", new CallableAction(onPushNotificationUserApprove), this);
        EventManager.subscribe("pushNotificationPopupComplete", new CallableAction(onScreenDone), this);
        // The hardware back button is treated the same as pressing reject.
        EventManager.subscribe("hardBackButtonPressed", new CallableAction(onPushNotificationUserReject), this);
        AnalyticsWrapper.sendEvent("pushPermission:enter", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
    }

    public virtual void Update()
    {
    }

    public virtual void onPushNotificationUserReject()
    {
        allowButton.gameObject.SetActive(false);
        rejectButton.gameObject.SetActive(false);
        AnalyticsWrapper.sendEvent("pushPermission:pressedReject");
        PlayerPrefs.SetString("pushPermissionRejectedApp", "true");
        PlayerPrefs.Save();
        EventManager.trigger("onPushNotificationUserReject");
        onScreenDone();
    }

    public virtual void onPushNotificationUserApprove()
    {
        continueButton.gameObject.SetActive(false);
        if (PlayerPrefs.HasKey("pushPermissionRejectedApp"))
        {
            // Allowing removes the mark left by an earlier reject, so the key is present only when
            // the latest choice was reject.
            PlayerPrefs.DeleteKey("pushPermissionRejectedApp");
        }
        StartCoroutine_Auto(onPushNotificationUserApproveCoRoutine());
    }

    public virtual IEnumerator onPushNotificationUserApproveCoRoutine()
    {
        AnalyticsWrapper.sendEvent("pushPermission:pressedAllow");
        // Registration waits for the configured delay. If no PushNotifications manager exists, the
        // allow choice ends with only the analytics event and a log line.
        yield return new WaitForSeconds(delayToPushNotificationPopup);
        if (pushNotificationManager)
        {
            AnalyticsWrapper.sendEvent("pushPermission:requested", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
            pushNotificationManager.register();
        }
        else
        {
            Debug.Log("Trying to register for push notification but there is no PushNotifications manager");
        }
    }

    public virtual void onScreenDone()
    {
        AnalyticsWrapper.sendEvent("pushPermission:done", JSON.Parse("{\"sendToMixpanel\": true}").AsObject);
        // The key is set below on the first completion, so only that run opens the session list.
        // Every later completion fires sessionDeselection and sends deselectSession to the web
        // view instead.
        if (PlayerPrefs.HasKey("pushPermissionRequested"))
        {
            EventManager.trigger("sessionDeselection");
            WebViewObject.send("deselectSession");
            return;
        }
        PlayerPrefs.SetString("pushPermissionRequested", "true");
        PlayerPrefs.Save();
        ((FlowManager)UnityEngine.Object.FindObjectOfType(typeof(FlowManager))).goToSessionList();
    }

    public virtual void Main()
    {
    }
}
