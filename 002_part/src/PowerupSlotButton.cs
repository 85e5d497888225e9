/*
 * Runs one slot-machine button whose role, chosen by state, is spin, skip or play. Start finds the
 * label, value and icon, under a ButtonGraphic child when one exists, then wires the role through
 * EventManager. Clicks reach onClick, which runs the stored action only while isEnabled is true,
 * and setEnabled ties that click handler to visibility. A primary spin button pays, triggers spin
 * and becomes a play button that triggers levelComplete.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class PowerupSlotButton : MonoBehaviour
{
    public SlotsButtonStates state;
    public bool isEnabled;
    public tk2dTextMesh buttonText;
    public tk2dTextMesh valueText;
    public tk2dSprite icon;
    public int price;
    private tk2dUIItem uiItem = default(tk2dUIItem);
    private tk2dSprite buttonGraphic;

    /// <summary>
    /// onClick invokes this with no arguments; the setup method for each role picks one of the
    /// onSpinClicked, onPlayClicked or onSkipClicked handlers.
    /// </summary>
    private Boo.Lang.ICallable action;

    public virtual void Start()
    {
        Transform graphicTransform = transform.Find("ButtonGraphic");
        Transform labelTransform = null;
        Transform valueTransform = null;
        Transform iconTransform = null;
        if (graphicTransform)
        {
            buttonGraphic = (graphicTransform.GetComponent(typeof(tk2dSprite)) as tk2dSprite);
            labelTransform = graphicTransform.transform.Find("Label");
            valueTransform = graphicTransform.transform.Find("Value");
            iconTransform = graphicTransform.transform.Find("Icon");
        }
        else
        {
            labelTransform = transform.Find("Label");
            valueTransform = transform.Find("Value");
            iconTransform = transform.Find("Icon");
        }
        // A reference is replaced only when its child exists, so an inspector-assigned value
        // survives a missing child.
        if (labelTransform)
        {
            buttonText = (labelTransform.GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh);
        }
        if (valueTransform)
        {
            valueText = (valueTransform.GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh);
        }
        if (iconTransform)
        {
            icon = (iconTransform.GetComponent(typeof(tk2dSprite)) as tk2dSprite);
        }
        if (state == SlotsButtonStates.SpinPrimary || state == SlotsButtonStates.SpinSecondary)
        {
            setSpinButton();
        }
        else if (state == SlotsButtonStates.Skip)
        {
            setSkipButton();
        }
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Runs the same OnEnable or OnDisable that Unity calls, so each call attaches or detaches the
    /// click handler and shows or hides the button.
    /// </summary>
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
        // Each enable adds one handler and each OnDisable removes one; OnDisable relies on uiItem
        // having been set by an earlier OnEnable.
        uiItem = (GetComponent(typeof(tk2dUIItem)) as tk2dUIItem);
        uiItem.OnClickUIItem += new Action<tk2dUIItem>(onClick);
        show();
    }

    public virtual void OnDisable()
    {
        uiItem.OnClickUIItem -= new Action<tk2dUIItem>(onClick);
        hide();
    }

    public virtual void setSpinButton()
    {
        EventManager.subscribe("spinComplete", new CallableAction(onSpinComplete), this);
        EventManager.subscribe("skip", new CallableAction<bool>(setEnabled), this, new UnityScript.Lang.Array(false));
        action = new CallableAction(onSpinClicked);
        Config config = UnityEngine.Object.FindObjectOfType(typeof(Config)) as Config;
        // Pass-and-play spins are free; otherwise the price and the label both come from
        // powerupSpinPrice, e.g. 50 gives price 50 and text "50".
        if (config.passAndPlay)
        {
            price = 0;
            valueText.text = "0";
        }
        else
        {
            SimpleJSON.JSONNode priceNode = config.economySettings["powerupSpinPrice"];
            price = priceNode.AsInt;
            valueText.text = (string)priceNode;
        }
        valueText.Commit();
        // Only the primary spin button starts enabled; onSpinComplete later re-enables both spin
        // buttons.
        if (state == SlotsButtonStates.SpinPrimary)
        {
            setEnabled(true);
            return;
        }
        setEnabled(false);
        EventManager.subscribe("levelComplete", new CallableAction<bool>(setEnabled), this, new UnityScript.Lang.Array(false));
    }

    public virtual void setPlayButton()
    {
        // Runs from onSpinClicked while the button is disabled, so it stays hidden until
        // spinComplete re-enables it.
        state = SlotsButtonStates.Play;
        buttonText.text = "PLAY";
        buttonText.Commit();
        // show leaves these on layer 9 in the Play state.
        icon.gameObject.layer = 9;
        valueText.gameObject.layer = 9;
        action = new CallableAction(onPlayClicked);
        Vector3 position = transform.position;
        position.y = position.y - 100f;
        transform.position = position;
        centerLabel();
        // This subscription is made only after the spin trigger call in onSpinClicked has
        // returned.
        EventManager.subscribe("spin", new CallableAction<bool>(setEnabled), this, new UnityScript.Lang.Array(false));
    }

    public virtual void setSkipButton()
    {
        EventManager.subscribe("spin", new CallableAction<bool>(setEnabled), this, new UnityScript.Lang.Array(false));
        action = new CallableAction(onSkipClicked);
        setEnabled(true);
    }

    public virtual void onClick(tk2dUIItem item)
    {
        // Clicks while disabled are dropped.
        if (isEnabled)
        {
            action.Call(new object[0]);
        }
    }

    public virtual void onSpinClicked()
    {
        // Disabling first blocks repeat clicks while the payment is pending; only a truthy result
        // triggers spin.
        setEnabled(false);
        CurrencyManager.pay(price, "purchase:powerupSpin", new CallableAction<object>((object success) =>
        {
            if (RuntimeServices.ToBool(success))
            {
                EventManager.trigger("spin");
                if (state == SlotsButtonStates.SpinPrimary)
                {
                    setPlayButton();
                }
            }
        }));
    }

    public virtual void onPlayClicked()
    {
        setEnabled(false);
        EventManager.trigger("levelComplete");
    }

    public virtual void onSkipClicked()
    {
        Debug.Log("onSkipClicked");
        setEnabled(false);
        EventManager.trigger("skip");
    }

    public virtual void onSpinComplete()
    {
        setEnabled(true);
    }

    public virtual void centerLabel()
    {
        buttonText.anchor = TextAnchor.MiddleCenter;
        Vector3 position = buttonText.transform.position;
        // Moves the label 55 units right, e.g. x 10 becomes 65.
        position.x = position.x + 55f;
        buttonText.transform.position = position;
    }

    public virtual void hide()
    {
        // Every renderer's object under this button, and the root as well, goes to layer 9.
        Component[] renderers = GetComponentsInChildren(typeof(Renderer));
        int i = 0;
        for (int count = renderers.Length; i < count; i++)
        {
            renderers[i].gameObject.layer = 9;
        }
        gameObject.layer = 9;
    }

    public virtual void show()
    {
        Component[] renderers = GetComponentsInChildren(typeof(Renderer));
        // In the Play state only the root, the label and buttonGraphic return to layer 0;
        // buttonGraphic must have been found in Start.
        gameObject.layer = 0;
        if (state == SlotsButtonStates.Play)
        {
            buttonText.gameObject.layer = 0;
            buttonGraphic.gameObject.layer = 0;
            return;
        }
        int i = 0;
        for (int count = renderers.Length; i < count; i++)
        {
            renderers[i].gameObject.layer = 0;
        }
    }
}
