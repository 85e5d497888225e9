/*
 * Wraps a tk2d UI item as a toggleable connect button. setEnabled stores the flag and then either
 * attaches the click handler and moves the button to layer 0, or detaches it and moves the button
 * to layer 9. A click is passed to the FacebookConnectScreen found in Start, but only while
 * isEnabled is true.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class FBConnectButton : MonoBehaviour
{
    public bool isEnabled;

    private tk2dUIItem uiItem;

    private FacebookConnectScreen screenLogic;

    public virtual void Start()
    {
        screenLogic = (FacebookConnectScreen)UnityEngine.Object.FindObjectOfType(typeof(FacebookConnectScreen));
    }

    public virtual void Update()
    {
    }

    public virtual void setEnabled(bool value)
    {
        isEnabled = value;
        if (isEnabled)
        {
            OnEnable();
        }
        else
        {
            OnDisable();
        }
    }

    public virtual void OnEnable()
    {
        // OnDisable reads this field, so OnEnable must have run at least once before the button is
        // disabled.
        uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
        // Each OnEnable adds another handler, so the button relies on calls alternating with
        // OnDisable to avoid duplicate click handlers.
        uiItem.OnClickUIItem += new Action<tk2dUIItem>(onClick);
        show();
    }

    public virtual void OnDisable()
    {
        // Removing a freshly built delegate detaches the one added in OnEnable, because delegate
        // equality compares the target and the method.
        uiItem.OnClickUIItem -= new Action<tk2dUIItem>(onClick);
        hide();
    }

    public virtual void onClick(tk2dUIItem item)
    {
        if (isEnabled)
        {
            screenLogic.onConnectButtonClick();
        }
    }

    public virtual void hide()
    {
        Component[] componentsInChildren = GetComponentsInChildren(typeof(Renderer));
        // Every child holding a Renderer is moved along with this object, so the whole button
        // changes layer together.
        foreach (Component component in componentsInChildren)
        {
            component.gameObject.layer = 9;
        }
        gameObject.layer = 9;
    }

    public virtual void show()
    {
        Component[] componentsInChildren = GetComponentsInChildren(typeof(Renderer));
        gameObject.layer = 0;
        foreach (Component component in componentsInChildren)
        {
            component.gameObject.layer = 0;
        }
    }

    public virtual void Main()
    {
    }
}
