/*
 * Keeps connection and session state in static fields that are driven by the "connectionLost",
 * "upToDate", "sessionState" and "sessionDeselection" events. A lost connection outside a session
 * freezes the app: a reconnect popup appears and the web view is hidden. When a session ends while
 * disconnected, the freeze happens then. "upToDate" marks the app connected and unfreezes it,
 * which destroys any popups. After a resume, Update waits delayBeforeNoNetwork seconds and adds a
 * no-network popup if the app is still frozen.
 */
using System;
using UnityEngine;
using P31RestKit;
using SimpleJSON;

[Serializable]
public class NetworkManager : MonoBehaviour {
  /// <summary>
  /// Static, so every instance shares it; the checks on it call setHiddenByPopup only when the
  /// frozen state changes.
  /// </summary>
  public static bool isFrozen;
  /// <summary>
  /// This is an absolute realtimeSinceStartup deadline, and 0 means none is pending; a resume at
  /// 100 s with a 15 s delay sets it to 115, and the first Update after that resets it and calls
  /// afterResumeAndWait once.
  /// </summary>
  public float resumeAndWaitThreshold;
  public float delayBeforeNoNetwork = 15;

  /// <summary>
  /// It starts as true, so the first "connectionLost" event is a real transition.
  /// </summary>
  static bool _isConnected = true;
  static public bool isConnected {
    get {
      return _isConnected;
    }
  }

  static bool _isInSession = false;
  static public bool isInSession {
    get {
      return _isInSession;
    }
  }

  private GameObject noNetworkPopup;
  private GameObject reconnectingPopup;

  public virtual void Start() {
    var config = (Config)GetComponent(typeof(Config));
    config.applyOverrides(this);

    EventManager.subscribe("connectionLost", onDisconnect, this);
    EventManager.subscribe("upToDate", onUpToDate, this);
    EventManager.subscribe("sessionState", onSessionSelection, this);
    EventManager.subscribe("sessionDeselection", onSessionDeselection, this);
  }

  public virtual void Update() {
    if (resumeAndWaitThreshold != 0 && Time.realtimeSinceStartup > resumeAndWaitThreshold) {
      resumeAndWaitThreshold = 0;
      afterResumeAndWait();
    }
  }

  public virtual void freeze() {
    // The popup is created only when none exists, so repeated freezes do not stack reconnect
    // popups.
    if (!reconnectingPopup) createPopup(PopupTypes.ReconnectPopup);

    if (!isFrozen) {
      WebViewObject.setHiddenByPopup(true);
      isFrozen = true;
    }
  }

  public virtual void unfreeze() {
    clearPopups();

    if (isFrozen) {
      WebViewObject.setHiddenByPopup(false);
      isFrozen = false;
    }
  }

  public virtual void OnApplicationPause(bool isPaused) {
    // Without this PlayerPrefs key, both pause and resume are ignored entirely.
    if (!PlayerPrefs.HasKey("facebookConnected")) return; // Be lax about connection if we don't have a facebook connection

    if (isPaused) {
      onDisconnect();
    } else {
      resumeAndWaitThreshold = Time.realtimeSinceStartup + delayBeforeNoNetwork;
    }
  }

  public virtual void afterResumeAndWait() {
    if (isFrozen && !noNetworkPopup) createPopup(PopupTypes.NoNetworkPopup);
  }

  public virtual void onUpToDate() {
    _isConnected = true;
    unfreeze();
  }

  public virtual void onDisconnect() {
    // Only the change from connected to disconnected acts; repeated losses do nothing.
    if (isConnected) {
      _isConnected = false;
      
      // During a session the freeze is deferred until onSessionDeselection finds the connection
      // still down.
      if (!isInSession) freeze();
    }
  }

  public virtual void onSessionSelection() {
    _isInSession = true;
  }

  public virtual void onSessionDeselection() {
    _isInSession = false;

    if (!isConnected) freeze();
  }

  /// <summary>
  /// The hud camera is preferred over the main camera. The prefab is loaded from Resources by the
  /// enum member's name, such as "NoNetworkPopup", and then centred under the camera's popup
  /// anchor.
  /// </summary>
  public virtual void createPopup(PopupTypes popupType) {
    GameObject popup = null;
    var hudCameraObj = GameObject.Find("hudCamera");

    Camera camera = null;
    if (hudCameraObj) camera = (Camera)hudCameraObj.GetComponent(typeof(Camera));
    else camera = Camera.main;

    var targetTrans = camera.transform.Find("PopupsAnchor");

    tk2dCameraAnchor anchor = null;
    GameObject anchorObject = null;

    if (popupType == PopupTypes.NoNetworkPopup) {
      noNetworkPopup = Instantiate(Resources.Load(popupType.ToString())) as GameObject;
      popup = noNetworkPopup;
    } else if (popupType == PopupTypes.ReconnectPopup) {
      reconnectingPopup = Instantiate(Resources.Load(popupType.ToString())) as GameObject;
      popup = reconnectingPopup;
    }

    if (targetTrans) {
      popup.transform.parent = targetTrans;
      var position = popup.transform.localPosition;
      position.x = 0;
      position.y = 0;
      popup.transform.localPosition = position;
    } else {
      // The new anchor gets the same "PopupsAnchor" name under the camera, so later calls find it
      // and reuse it.
      anchorObject = new GameObject("PopupsAnchor");
      anchor = (tk2dCameraAnchor)anchorObject.AddComponent(typeof(tk2dCameraAnchor));

      popup.transform.parent = anchor.transform;

      anchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
      anchor.AnchorCamera = camera;

      anchor.transform.parent = camera.transform;
    }
  }

  public virtual void clearPopups() {
    if (noNetworkPopup) {
      Destroy(noNetworkPopup);
      noNetworkPopup = null;
    }

    if (reconnectingPopup) {
      Destroy(reconnectingPopup);
      reconnectingPopup = null;
    }

    // config.modalPopupActive is cleared once neither popup remains.
    if (noNetworkPopup == null && reconnectingPopup == null) {
      var config = (Config)FindObjectOfType(typeof(Config));
      config.modalPopupActive = false;
    }
  }
}
