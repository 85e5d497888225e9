/*
 * Builds and runs a popup from its own sprite, which serves as the modal background. On start it
 * finds the shared Config, a child "PopupBackground" and an optional "Content" sprite, then fades
 * the background and shows the popup. Showing and hiding move this object and every child that has
 * a Renderer between layers 8 and 9. A "closePopup" event runs onCloseButton, which raises
 * closeEventName, hides the popup and then destroys it.
 */
using System;
using UnityEngine;
using SimpleJSON;
using Holoville.HOTween;

[Serializable]
public class ModalPopup : MonoBehaviour {
  public float opacity;
  public float showDelaySeconds;
  public int marginsPercent;
  public bool modal;
  public string closeEventName;
  private tk2dBaseSprite modalBackground;
  private tk2dBaseSprite popupBackground;
  private tk2dBaseSprite content;
  private PopupCloseButton closeButton;
  private Config config;
  private tk2dSpriteAnimator animator;

  public virtual void Start() {
    // Listeners on the default event name are notified whenever no name is set in the inspector.
    if (string.IsNullOrEmpty(closeEventName)) closeEventName = "popupDestroyed";

    config = (Config)FindObjectOfType(typeof(Config));
    modalBackground = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
    popupBackground = (tk2dBaseSprite)modalBackground.transform.Find("PopupBackground").GetComponent(typeof(tk2dBaseSprite));
    animator = (tk2dSpriteAnimator)GetComponentInChildren(typeof(tk2dSpriteAnimator));
    var contentTrans = popupBackground.transform.Find("Content");
    if (contentTrans) content = (tk2dBaseSprite)contentTrans.GetComponent(typeof(tk2dBaseSprite));

    closeButton = (PopupCloseButton)FindObjectOfType(typeof(PopupCloseButton));

    // Opacity is a percentage, so 60 gives an alpha of 0.6.
    var alpha = opacity / 100;
    var color = modalBackground.color;
    color.a = alpha;
    modalBackground.color = color;

    EventManager.subscribe("closePopup", onCloseButton, this);

    // Only modal popups set the flag, but hide clears it for every popup.
    if (modal) config.modalPopupActive = true;

    show();
  }

  public virtual void hide() {
    config.modalPopupActive = false;
    var renderers = GetComponentsInChildren(typeof(Renderer));
    foreach (var renderer in renderers) renderer.gameObject.layer = 9;
    gameObject.layer = 9;

    if (closeButton) closeButton.setEnabled(false);
  }

  public virtual void show() {
    var renderers = GetComponentsInChildren(typeof(Renderer));
    gameObject.layer = 8;
    foreach (var renderer in renderers) renderer.gameObject.layer = 8;

    if (closeButton) closeButton.setEnabled(true);
  }

  public virtual void onCloseButton() {
    EventManager.trigger(closeEventName);
    hide();
    // modalBackground came from GetComponent on this object, so this destroys the popup itself
    // after the close event and hide have run.
    Destroy(modalBackground.gameObject);
  }
}
