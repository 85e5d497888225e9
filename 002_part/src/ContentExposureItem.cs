/*
 * Drives one card in a content-exposure panel that shows an unlockable item and plays its unlock.
 * Awake caches the card's child sprites and labels through fixed child paths and finds the shared
 * Config and ContentExposurePanel. Start then subscribes to events named after itemId and calls
 * setup, which fills in the texts, tints the card by item type and picks the locked or unlocked
 * look and the coming-soon, arena or normal layout. A press on the unlock button asks
 * ContentManager to unlock the item. The card's unlock-success event tweens the card to full
 * colour, adds sparks and then reports back to the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SimpleJSON;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class ContentExposureItem : MonoBehaviour
{
	public int unlocksAtLevel;

	public float price;

	public string itemType;

	public string spriteName;

	public string title;

	public string subtitle;

	public bool isUnlocked;

	public int index;

	public float unlockAnimationTime;

	public tk2dBaseSprite background;

	public int offsetX;

	public string itemId;

	public AudioClip exposureSound;

	private tk2dBaseSprite fillColor;

	private tk2dBaseSprite footer;

	private tk2dTextMesh typeLabel;

	private tk2dTextMesh itemTitle;

	private tk2dTextMesh itemSubtitle;

	private tk2dTextMesh unlockTitle;

	private FenralinButton unlockButton;

	private tk2dTextMesh unlockPriceLabel;

	private tk2dTextMesh unlockLevelLabel;

	private tk2dBaseSprite itemIcon;

	private tk2dBaseSprite itemRays;

	private tk2dBaseSprite itemHeader;

	private Color32 primaryColor;

	private Color32 secondaryColor;

	private GameObject sparks;

	private Color32 textColor;

	private ContentExposurePanel contentExposurePanel;

	private Config config;

	/// <summary>
	/// Dark grey, fully opaque; unlocked titles and subtitles use it as their text colour.
	/// </summary>
	public ContentExposureItem()
	{
		textColor = new Color32(51, 51, 51, byte.MaxValue);
	}

	public virtual void Awake()
	{
		// Each lookup expects the named child to exist: Find returns null for a missing path, and
		// the following GetComponent call then throws.
		config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
		background = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
		fillColor = (tk2dBaseSprite)transform.Find("FillColor").GetComponent(typeof(tk2dBaseSprite));
		footer = (tk2dBaseSprite)transform.Find("ItemFooter").GetComponent(typeof(tk2dBaseSprite));
		typeLabel = (tk2dTextMesh)footer.transform.Find("ChapterLabel").GetComponent(typeof(tk2dTextMesh));
		itemTitle = (tk2dTextMesh)fillColor.transform.Find("ItemTitle").GetComponent(typeof(tk2dTextMesh));
		itemSubtitle = (tk2dTextMesh)fillColor.transform.Find("ItemSubtitle").GetComponent(typeof(tk2dTextMesh));
		itemHeader = (tk2dBaseSprite)transform.Find("ItemHeader").GetComponent(typeof(tk2dBaseSprite));
		unlockTitle = (tk2dTextMesh)itemHeader.transform.Find("UnlockTitle").GetComponent(typeof(tk2dTextMesh));
		unlockButton = (FenralinButton)transform.Find("UnlockButton").GetComponent(typeof(FenralinButton));
		unlockPriceLabel = (tk2dTextMesh)unlockButton.transform.Find("UnlockPriceLabel").GetComponent(typeof(tk2dTextMesh));
		unlockLevelLabel = (tk2dTextMesh)itemHeader.transform.Find("UnlockLevelBackground/UnlockLevelLabel").GetComponent(typeof(tk2dTextMesh));
		itemIcon = (tk2dBaseSprite)fillColor.transform.Find("PowerupIcon").GetComponent(typeof(tk2dBaseSprite));
		itemRays = (tk2dBaseSprite)itemIcon.transform.Find("ItemRays").GetComponent(typeof(tk2dBaseSprite));
		contentExposurePanel = (ContentExposurePanel)UnityEngine.Object.FindObjectOfType(typeof(ContentExposurePanel));
		// localPosition returns a copy of the struct, so the copy is edited and assigned back; the
		// same pattern recurs below.
		Vector3 footerPosition = footer.transform.localPosition;
		footerPosition.z = -1;
		footer.transform.localPosition = footerPosition;
	}

	public virtual void Start()
	{
		// Tutorial mode and the coming-soon placeholder get no unlock-press handler. The success
		// handler is always subscribed, so an unlock requested from elsewhere still animates this
		// card.
		if (!config.tutorial && itemId != "comingSoon")
		{
			// Appending itemId gives each card its own button event, so a press reaches only that
			// card.
			unlockButton.eventName = "unlockButtonPressed" + itemId;
			EventManager.subscribe("unlockButtonPressed" + itemId, new VoidCallable(onUnlockButtonPressed), this);
		}
		EventManager.subscribe("unlockItemSuccess" + itemId, new BoolCallable(onUnlockItemSuccess), this);
		setup();
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// The button is hidden first; setLocked may show it again through updateNextUnlock. color runs
	/// before the lock state because setUnlocked reuses primaryColor, while setLocked overwrites
	/// the fill with grey. The coming-soon check comes before the arena check, so a coming-soon
	/// arena card gets the coming-soon layout.
	/// </summary>
	public virtual void setup()
	{
		unlockButton.gameObject.SetActive(false);
		itemTitle.text = title;
		itemSubtitle.text = subtitle;
		unlockLevelLabel.text = unlocksAtLevel.ToString();
		unlockPriceLabel.text = price.ToString();
		typeLabel.text = "NEW " + itemType + "!";
		color();
		if (isUnlocked)
		{
			setUnlocked();
		}
		else
		{
			setLocked();
		}
		if (itemId == "comingSoon")
		{
			setComingSoon();
		}
		else if (itemType == "ARENA")
		{
			setArenaItem();
		}
		else
		{
			itemIcon.SetSprite(spriteName);
			if (itemId == "powerup_Thief")
			{
				// The icon for this one item is drawn at 0.7 of the normal size.
				itemIcon.visibleSize = new Vector3(0.7f, 0.7f, 1);
			}
		}
	}

	/// <summary>
	/// Any itemType other than the three listed leaves primaryColor and secondaryColor as they
	/// were, and those values are still applied below.
	/// </summary>
	public virtual void color()
	{
		if (itemType == "ARENA")
		{
			primaryColor = new Color32(255, 202, 0, byte.MaxValue);
			secondaryColor = new Color32(245, 175, 1, byte.MaxValue);
		}
		else if (itemType == "POWER")
		{
			primaryColor = new Color32(177, 77, 173, byte.MaxValue);
			secondaryColor = new Color32(118, 44, 169, byte.MaxValue);
		}
		else if (itemType == "GAME CHANGER")
		{
			primaryColor = new Color32(255, 55, 135, byte.MaxValue);
			secondaryColor = new Color32(221, 0, 116, byte.MaxValue);
		}
		background.color = primaryColor;
		fillColor.color = primaryColor;
		footer.color = secondaryColor;
	}

	/// <summary>
	/// Greys out the fill and texts, shows the unlock header and its title, and tints the rays
	/// light grey.
	/// </summary>
	public virtual void setLocked()
	{
		fillColor.color = new Color32(170, 170, 170, byte.MaxValue);
		itemHeader.renderer.enabled = true;
		unlockTitle.renderer.enabled = true;
		updateNextUnlock();
		itemTitle.color = new Color32(170, 170, 170, byte.MaxValue);
		itemSubtitle.color = new Color32(170, 170, 170, byte.MaxValue);
		Vector3 iconPosition = itemIcon.transform.localPosition;
		iconPosition.z = 0;
		itemIcon.transform.localPosition = iconPosition;
		Vector3 raysPosition = itemRays.transform.localPosition;
		raysPosition.z = 0.1f;
		itemRays.transform.localPosition = raysPosition;
		itemRays.color = new Color32(200, 200, 200, byte.MaxValue);
	}

	/// <summary>
	/// Only alpha is raised to 1 here, so the icon and rays keep their RGB. The icon is set to the
	/// same z of -0.2 that the unlock animation uses.
	/// </summary>
	public virtual void setUnlocked()
	{
		fillColor.color = primaryColor;
		Color iconColor = itemIcon.color;
		iconColor.a = 1;
		itemIcon.color = iconColor;
		Color raysColor = itemRays.color;
		raysColor.a = 1;
		itemRays.color = raysColor;
		itemHeader.renderer.enabled = false;
		unlockTitle.renderer.enabled = false;
		itemTitle.color = textColor;
		itemSubtitle.color = textColor;
		Vector3 iconPosition = itemIcon.transform.localPosition;
		iconPosition.z = -0.2f;
		itemIcon.transform.localPosition = iconPosition;
	}

	public virtual void unlock(bool userInitiated)
	{
		// The card reacts to success only through the "unlockItemSuccess" + itemId event, which
		// calls onUnlockItemSuccess with the flag.
		ContentManager.attemptToUnlockItem(itemId, userInitiated);
	}

	public virtual void onUnlockItemSuccess(bool userInitiated)
	{
		// The Color32 values convert to Color because the tweens animate Color properties.
		Color unlockedFillColor = primaryColor;
		Color unlockedTextColor = textColor;
		unlockTitle.text = "UNLOCKED!";
		unlockButton.gameObject.SetActive(false);
		sparks = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Sparks") as GameObject);
		sparks.transform.localScale = new Vector3(0.8f, 0.8f, 1);
		sparks.transform.parent = itemIcon.transform;
		sparks.transform.localPosition = Vector3.zero;
		Vector3 iconPosition = itemIcon.transform.localPosition;
		iconPosition.z = -0.2f;
		itemIcon.transform.localPosition = iconPosition;
		AudioSource.PlayClipAtPoint(exposureSound, UnityEngine.Camera.mainCamera.transform.position);
		// All five tweens share one duration; only the last one carries OnComplete, so the
		// completion path runs once.
		HOTween.To(fillColor, unlockAnimationTime, new TweenParms().Prop("color", unlockedFillColor));
		HOTween.To(itemIcon, unlockAnimationTime, new TweenParms().Prop("color", Color.white));
		HOTween.To(itemRays, unlockAnimationTime, new TweenParms().Prop("color", Color.white));
		HOTween.To(itemTitle, unlockAnimationTime, new TweenParms().Prop("color", unlockedTextColor));
		HOTween.To(itemSubtitle, unlockAnimationTime, new TweenParms().Prop("color", unlockedTextColor).OnComplete(new TweenDelegate.TweenCallback(() => onUnlockComplete(userInitiated))));
	}

	public virtual void onUnlockComplete(bool userInitiated)
	{
		StartCoroutine_Auto(onUnlockCompleteCoroutine(userInitiated));
	}

	public virtual IEnumerator onUnlockCompleteCoroutine(bool userInitiated)
	{
		// The sparks stay up half a second past one more animation length. With
		// unlockAnimationTime 1, they go off 1.5 s after the tweens end, which is 2.5 s after the
		// unlock started.
		yield return new WaitForSeconds(unlockAnimationTime + 0.5f);
		sparks.SetActive(false);
		contentExposurePanel.onUnlockComplete(userInitiated);
	}

	public virtual void onUnlockButtonPressed()
	{
		AnalyticsWrapper.sendEvent("ContentExposure:unlockPressed", JSON.Parse("{\"sendToMixpanel\": true, \"sendToServer\": true, \"itemId\": " + itemId + "}").AsObject);
		// The panel is moved to this card's index and scrolling is turned off before the unlock
		// request is sent.
		contentExposurePanel.scrollTo(index, true);
		contentExposurePanel.disableScroll();
		unlock(true);
	}

	/// <summary>
	/// The header text ends in a space because unlockLevelLabel shows the level number next to it.
	/// </summary>
	public virtual void updateNextUnlock()
	{
		// The button shows only when all of these hold: not in tutorial, the panel reports this
		// index as the next unlock, the item is not the placeholder, and the level-up screen is
		// not about to auto-unlock.
		if (!config.tutorial && contentExposurePanel.isNextUnlock(index) && itemId != "comingSoon")
		{
			unlockTitle.text = "NEXT UNLOCK AT LEVEL ";
			LevelUpScreen levelUpScreen = contentExposurePanel.levelUpScreen;
			if (!levelUpScreen.goingToAutoUnlock)
			{
				unlockButton.gameObject.SetActive(true);
			}
		}
		else
		{
			unlockTitle.text = "UNLOCKS AT LEVEL ";
			unlockButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs after setLocked or setUnlocked, so it overrides their look. It hides the icon, header
	/// and fills, centres a white, wrapped title at half scale, dims the rays to 0.3 alpha and
	/// clears the type label.
	/// </summary>
	public virtual void setComingSoon()
	{
		itemIcon.renderer.enabled = false;
		itemHeader.gameObject.SetActive(false);
		itemTitle.transform.localPosition = Vector3.zero;
		itemTitle.scale = new Vector2(0.5f, 0.5f);
		itemTitle.color = Color.white;
		itemTitle.maxChars = 50;
		itemTitle.formatting = true;
		itemTitle.wordWrapWidth = 400;
		fillColor.renderer.enabled = false;
		transform.Find("Fill").gameObject.renderer.enabled = false;
		Color raysColor = itemRays.color;
		raysColor.a = 0.3f;
		itemRays.color = raysColor;
		typeLabel.text = string.Empty;
	}

	public virtual void setArenaItem()
	{
		// The arena icon is taken from the sprite collection of the rays sprite, not from
		// spriteName.
		itemIcon.SetSprite(itemRays.Collection, "newArenaItem");
		Vector3 iconPosition = itemIcon.transform.localPosition;
		iconPosition.y = 10;
		itemIcon.transform.localPosition = iconPosition;
		Vector3 raysPosition = itemRays.transform.localPosition;
		raysPosition.y = 30;
		itemRays.transform.localPosition = raysPosition;
		Vector3 titlePosition = itemTitle.transform.localPosition;
		titlePosition.y = 8;
		itemTitle.transform.localPosition = titlePosition;
		titlePosition = itemTitle.transform.localPosition;
		titlePosition.x = 8;
		itemTitle.transform.localPosition = titlePosition;
		itemTitle.color = Color.white;
		itemTitle.formatting = true;
		itemTitle.wordWrapWidth = 170;
		itemTitle.scale = new Vector3(0.32f, 0.32f, 1);
		itemSubtitle.gameObject.renderer.enabled = false;
	}

	public virtual void Main()
	{
	}

	/// <summary>
	/// Wraps an Action&lt;bool&gt; as an ICallable for EventManager. Call casts the first argument,
	/// so an empty array or a non-bool value throws.
	/// </summary>
	private sealed class BoolCallable : ICallable
	{
		private readonly Action<bool> action;

		public BoolCallable(Action<bool> action)
		{
			this.action = action;
		}

		public object Call(object[] args)
		{
			action((bool)args[0]);
			return null;
		}
	}

	/// <summary>
	/// Ignores any arguments it is called with.
	/// </summary>
	private sealed class VoidCallable : ICallable
	{
		private readonly Action action;

		public VoidCallable(Action action)
		{
			this.action = action;
		}

		public object Call(object[] args)
		{
			action();
			return null;
		}
	}
}
