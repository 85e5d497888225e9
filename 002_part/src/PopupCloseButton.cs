/*
 * A close button that raises "closePopup" on click while it is enabled, and ModalPopup listens for
 * that event. setEnabled calls OnEnable and OnDisable directly, and Unity also calls them when the
 * component is toggled. They attach or detach the click handler and move the renderers between
 * layers 8 and 9, as ModalPopup does.
 */
using System;
using UnityEngine;
using SimpleJSON;

[Serializable]
public class PopupCloseButton : MonoBehaviour {
  public bool isEnabled = false;
  private tk2dUIItem uiItem;
  private tk2dBaseSprite buttonGraphic;
  private tk2dBaseSprite icon;

  public virtual void Start() {
    // This needs a child named "ButtonGraphic"; without one, Find returns null and the call
    // throws.
    buttonGraphic = (tk2dBaseSprite)transform.Find("ButtonGraphic").GetComponent(typeof(tk2dBaseSprite));
  }
  public virtual void Update() {}

  public virtual void setEnabled(bool value) {
    isEnabled = value;

    if (isEnabled) OnEnable();
    else OnDisable();
  }

  public virtual void OnEnable() {
    uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
    // A copy from an earlier enable is removed first, so the handler is attached once.
    uiItem.OnClickUIItem -= onClick;
    uiItem.OnClickUIItem += onClick;

    show();
  }
  public virtual void OnDisable() {
    uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
    uiItem.OnClickUIItem -= onClick;

    hide();
  }
  /// <summary>
  /// Unity's own OnEnable attaches the handler even while isEnabled is still false, so this check
  /// blocks those clicks.
  /// </summary>
  public virtual void onClick(tk2dUIItem item) { if(isEnabled) EventManager.trigger("closePopup"); }

  public virtual void hide() {
    var renderers = GetComponentsInChildren(typeof(Renderer));
    foreach (var renderer in renderers) renderer.gameObject.layer = 9;
    gameObject.layer = 9;
  }

  public virtual void show() {
    var renderers = GetComponentsInChildren(typeof(Renderer));
    gameObject.layer = 8;
    foreach (var renderer in renderers) renderer.gameObject.layer = 8;
  }
}
