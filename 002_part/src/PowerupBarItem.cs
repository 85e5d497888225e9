/*
 * One selectable entry in a powerup bar. Awake caches the background and icon sprites and names
 * the item's button event after its powerup type. Start destroys the item if the PowerupManager
 * disallows that type; otherwise it sets and shows the price and subscribes to the click event and
 * to "powerupSelected". A click broadcasts "powerupSelected" with this item, which every
 * subscribed item answers by clearing its highlight, and then highlights this item.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class PowerupBarItem : MonoBehaviour
{
    public PowerupTypes powerupType;

    public int price;

    public string title;

    public string subtitle;

    public tk2dSprite icon;

    public int itemCalcWidth;

    public int padding;

    private PowerupManager powerupManager;

    private tk2dTextMesh priceLabel;

    private tk2dSlicedSprite background;

    private Color labelColor;

    public PowerupBarItem()
    {
    }

    public virtual void Awake()
    {
        background = (tk2dSlicedSprite)GetComponent(typeof(tk2dSlicedSprite));
        // The icon comes from a child named Icon. The button event named on the next line uses the
        // same powerupType string that Start subscribes with, so the two must stay built the same
        // way.
        icon = (tk2dSprite)transform.Find("Icon").GetComponent(typeof(tk2dBaseSprite));
        ((FenralinButton)transform.GetComponent(typeof(FenralinButton))).eventName = "powerupSelectorClick" + powerupType.ToString();
    }

    public virtual void Start()
    {
        Config config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
        powerupManager = (PowerupManager)UnityEngine.Object.FindObjectOfType(typeof(PowerupManager));
        if (!powerupManager.isAllowed(powerupType))
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
            // In pass-and-play mode every item costs 0. Any price of 0 or less, including that
            // one, is shown as FREE below.
            price = ((!config.passAndPlay) ? powerupManager.getPowerupPrice(powerupType) : 0);
            priceLabel = (tk2dTextMesh)transform.Find("Price").GetComponent(typeof(tk2dTextMesh));
            if (price > 0)
            {
                priceLabel.text = price.ToString();
            }
            else
            {
                priceLabel.text = "FREE";
            }
            priceLabel.Commit();
            // The committed label color is saved so that deselect can restore it after a selection
            // turns the label white.
            labelColor = priceLabel.color;
            EventManager.subscribe("powerupSelectorClick" + powerupType.ToString(), new CallableAction(onPowerupSelectorClick), this);
            EventManager.subscribe("powerupSelected", new CallableAction(deselect), this);
        }
    }

    public virtual void Update()
    {
    }

    public virtual void deselect()
    {
        // The background is checked before use, while priceLabel is not; priceLabel is only set in
        // Start's allowed branch, which is also where this handler is subscribed.
        if (background)
        {
            Color color = background.color;
            color.a = 0;
            background.color = color;
            priceLabel.color = labelColor;
        }
    }

    public virtual void onPowerupSelectorClick()
    {
        EventManager.trigger("powerupSelected", new UnityScript.Lang.Array(new object[1] { this }));
        if (background)
        {
            Color color = background.color;
            color.a = 1;
            background.color = color;
        }
        priceLabel.color = Color.white;
    }

    public virtual void Main()
    {
    }
}
