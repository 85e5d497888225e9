/*
 * Shows a panel that slides in to offer one suggested action, based on the suggestion type
 * SuggestionLogic picks. updateByType resets the panel and asks SuggestionLogic for a suggestion.
 * Suggestions tied to another participant wait in getUserData until user data arrives, then run
 * the stored action to fill the panel; the other types fill it at once. The panel only appears
 * once onInitDone and onXpAnimationComplete have both run and config.winnerPlayerNumber is -1, and
 * whichever runs second calls show. Button clicks come back through the "suggestionButtonClick"
 * EventManager event.
 */
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using SimpleJSON;
using Holoville.HOTween;
using UnityEngine;
using System;
using Boo.Lang.Runtime;

[System.Serializable]
public class SuggestionPanel : MonoBehaviour {

	/// <summary>
	/// Duration, as passed to HOTween.To in show.
	/// </summary>
	public float animationTime;
	/// <summary>
	/// Amount added to the current local y when the panel slides in.
	/// </summary>
	public float appearanceOffset;
	/// <summary>
	/// Only the y component is used, by hide, as the resting position.
	/// </summary>
	public Vector3 originalPosition = new Vector3 (0, -400, -5);
	public AudioClip panelAppearSound;
	/// <summary>
	/// isInitDone and isXpAnimationDone are both required before show is called from the event
	/// path.
	/// </summary>
	public bool isInitDone;
	public bool isXpAnimationDone;
	public bool isShowing;

	private SuggestionLogic suggestionLogic;
	private tk2dTextMesh title;
	private tk2dTextMesh subtitle;
	private tk2dTextMesh buttonLabel;
	private tk2dBaseSprite icon;
	private FenralinButton fenralinButton;
	private ComparisonScreen comparisonScreen;
	private LevelUpScreen levelUpScreen;
	private GameObject spinner;
	private Tweener activeAnimation;
	private bool isAnimating;
	private FacebookConnector fbConnector;
	public UserData userData;
	/// <summary>
	/// Set by updateByType for participant-based suggestions and invoked by getUserData once a
	/// named user is available.
	/// </summary>
	private ICallable action;
	private Vector3 userImageScale = new Vector3 (0.55f, 0.55f, 1f);
	private tk2dSlicedSprite button;
	private Config config;
	private bool afterNudge;

	/// <summary>
	/// Wraps a parameterless Action as a Boo ICallable, so EventManager subscriptions and the
	/// stored action can run C# methods; Call ignores its arguments and returns null.
	/// </summary>
	private sealed class ActionCallable : ICallable {
		private Action callback;

		public ActionCallable (Action callback) {
			this.callback = callback;
		}

		public object Call (object[] args) {
			callback ();
			return null;
		}
	}

	// Main methods

	public virtual void Awake () {
		// Children are looked up by fixed names, so the prefab hierarchy must contain
		// SuggestionItem/TextHolder/Title, Subtitle, Button/ButtonLabel and Icon, or the chained
		// calls throw.
		Transform suggestionItem = transform.Find ("SuggestionItem");
		Transform textHolder = suggestionItem.transform.Find ("TextHolder");
		button = (tk2dSlicedSprite)suggestionItem.transform.Find ("Button").GetComponent (typeof (tk2dSlicedSprite));
		title = (tk2dTextMesh)textHolder.transform.Find ("Title").GetComponent (typeof(tk2dTextMesh));
		subtitle = (tk2dTextMesh)textHolder.transform.Find ("Subtitle").GetComponent (typeof(tk2dTextMesh));
		buttonLabel = (tk2dTextMesh)button.transform.Find ("ButtonLabel").GetComponent (typeof(tk2dTextMesh));
		icon = (tk2dBaseSprite)suggestionItem.Find ("Icon").GetComponent (typeof(tk2dBaseSprite));
		// The icon stays hidden until one of the set methods gives it content.
		icon.gameObject.renderer.enabled = false;
		fenralinButton = (FenralinButton)transform.GetComponentInChildren (typeof(FenralinButton));
		comparisonScreen = (ComparisonScreen)FindObjectOfType (typeof(ComparisonScreen));
		levelUpScreen = (LevelUpScreen)FindObjectOfType (typeof(LevelUpScreen));
		// The spinner comes from the ComparisonScreen when one exists, otherwise from the
		// LevelUpScreen, which must then be present.
		if (comparisonScreen) {
			spinner = comparisonScreen.spinner;
		} else {
			spinner = levelUpScreen.spinner;
		}
		suggestionLogic = (SuggestionLogic)GetComponent (typeof(SuggestionLogic));
		fbConnector = (FacebookConnector)FindObjectOfType (typeof(FacebookConnector));
		config = (Config)FindObjectOfType (typeof(Config));
		// The event name given to the button matches the subscription below, which is how clicks
		// reach onSuggestionButtonClick.
		fenralinButton.eventName = "suggestionButtonClick";
		EventManager.subscribe ("suggestionButtonClick", new ActionCallable (onSuggestionButtonClick), this);
		EventManager.subscribe ("xpAnimationComplete", new ActionCallable (onXpAnimationComplete), this);
	}

	public virtual void Start () {
		// In the LevelUp scene the panel shows immediately, without waiting for onInitDone or
		// onXpAnimationComplete.
		if (Application.loadedLevelName == "LevelUp") 
			show ();
	}

	public virtual void Update () {

	}

	// Custom methods
	public virtual void updateByType () {
		// A destroyed Unity object compares false here; in that case userData is cleared so
		// getUserData fetches fresh data, the icon is found again, and the spinner is hidden.
		if (!icon) {
			userData = null;
			afterNudge = true;
			icon = (tk2dBaseSprite)transform.Find ("SuggestionItem").Find ("Icon").GetComponentInChildren (typeof(tk2dBaseSprite));
			spinner.SetActive (false);
		}

		// The panel snaps back to its resting y before SuggestionLogic picks the suggestion read
		// on the next lines.
		hide ();
		suggestionLogic.setCurrentSuggestion ();

		SuggestionTypes suggestionType = suggestionLogic.currentSuggestionType;
		// The four participant types defer their setter until getUserData has a named user.
		// FacebookConnect, Invite and Share fill the panel at once and call onInitDone. NextButton
		// bypasses the panel and never sets isInitDone.
		if (suggestionType == SuggestionTypes.MyTurn) {
			action = new ActionCallable (setMyTurn);
			StartCoroutine (getUserData (suggestionLogic.participantId));
		} else if (suggestionType == SuggestionTypes.NewGameFriend) {
			action = new ActionCallable (setNewGameFriend);
			StartCoroutine (getUserData (suggestionLogic.participantId));
		} else if (suggestionType == SuggestionTypes.NewGameRandom) {
			action = new ActionCallable (setNewGameRandom);
			StartCoroutine (getUserData (suggestionLogic.participantId));
		} else if (suggestionType == SuggestionTypes.Nudge) {
			action = new ActionCallable (setNudge);
			StartCoroutine (getUserData (suggestionLogic.participantId));
		} else if (suggestionType == SuggestionTypes.FacebookConnect) {
			setFacebookConnect ();
			onInitDone ();
		} else if (suggestionType == SuggestionTypes.Invite) {
			setInvite ();
			onInitDone ();
		} else if (suggestionType == SuggestionTypes.Share) {
			setShare ();
			onInitDone ();
		} else if (suggestionType == SuggestionTypes.NextButton) {
			setNextButton ();
		}
	}

	/// <summary>
	/// Depends on userData having been filled by getUserData; the title and label differ for a
	/// session that is suggested as new.
	/// </summary>
	public virtual void setMyTurn () {
		if (suggestionLogic.isSuggestedSessionToPlayNew) {
			title.text = "NEW GAME!";
			buttonLabel.text = "JOIN";
		} else {
			title.text = "MAKE YOUR MOVE";
			buttonLabel.text = "PLAY";
		}
		subtitle.text = "with " + userData.firstName;
		// The player image loads in a coroutine, while the icon renderer is enabled right away.
		StartCoroutine (fbConnector.displayPlayerImage (userData.fbUserId, icon.transform, userImageScale, null));
		icon.gameObject.renderer.enabled = true;
	}

	public virtual void setNewGameFriend () {
		title.text = "START NEW GAME";
		subtitle.text = "with " + userData.firstName;
		StartCoroutine (fbConnector.displayPlayerImage (userData.fbUserId, icon.transform, userImageScale, null));
		icon.gameObject.renderer.enabled = true;
		buttonLabel.text = "START";
	}

	public virtual void setNewGameRandom () {
		title.text = "START NEW GAME";
		subtitle.text = "with " + userData.firstName;
		StartCoroutine (fbConnector.displayPlayerImage (userData.fbUserId, icon.transform, userImageScale, null));
		icon.gameObject.renderer.enabled = true;
		buttonLabel.text = "START";
	}

	public virtual void setNudge () {
		title.text = "IT'S BEEN A WHILE";
		subtitle.text = "with " + userData.firstName;
		StartCoroutine (fbConnector.displayPlayerImage (userData.fbUserId, icon.transform, userImageScale, null));
		icon.gameObject.renderer.enabled = true;
		buttonLabel.text = "NUDGE";
	}

	public virtual void setInvite () {
		title.text = "INVITE FRIENDS!";

		icon.SetSprite (((tk2dBaseSprite)fenralinButton.GetComponent (typeof(tk2dBaseSprite))).Collection, "inviteIcon");
		// The shift is relative to the current position, so each call lowers the icon a further 5
		// units.
		icon.transform.localPosition = new Vector3 (icon.transform.localPosition.x, icon.transform.localPosition.y - 5, icon.transform.localPosition.z);
		icon.gameObject.renderer.enabled = true;
		buttonLabel.text = "INVITE";
		// setIncentivized writes a generic subtitle, and the next line overwrites it with
		// per-invite wording, so these two lines must stay in this order.
		setIncentivized ();
		subtitle.text = "Get " + suggestionLogic.reward + " coins per invite!";
	}

	public virtual void setFacebookConnect () {
		title.text = "CONNECT TO FACEBOOK";
		// Shrinks the label by 0.05 on x and y relative to its current scale; Commit pushes the
		// change to the text mesh.
		buttonLabel.scale = new Vector3 (buttonLabel.scale.x - 0.05f, buttonLabel.scale.y - 0.05f, buttonLabel.scale.z);
		buttonLabel.Commit ();

		icon.SetSprite (((tk2dBaseSprite)fenralinButton.GetComponent (typeof(tk2dBaseSprite))).Collection, "facebookConnect");
		icon.transform.localPosition = new Vector3 (icon.transform.localPosition.x, icon.transform.localPosition.y - 5, icon.transform.localPosition.z);
		icon.gameObject.renderer.enabled = true;

		setIncentivized ();
	}

	public virtual void setShare () {
		title.text = "SHARE LOONIES";
		icon.SetSprite (((tk2dBaseSprite)fenralinButton.GetComponent (typeof(tk2dBaseSprite))).Collection, "facebookShareIcon");
		icon.transform.localPosition = new Vector3 (icon.transform.localPosition.x, icon.transform.localPosition.y - 5, icon.transform.localPosition.z);
		icon.gameObject.renderer.enabled = true;

		setIncentivized ();
	}

	/// <summary>
	/// Turns the button into a fixed 95x95 sticker. It hides the label, swaps the sprite, zeroes
	/// the sliced borders so the sticker is drawn whole, moves it to x=232 and rebuilds the mesh
	/// with Build.
	/// </summary>
	public virtual void setIncentivized () {
		subtitle.text = "Get " + suggestionLogic.reward + " coins free";
		buttonLabel.renderer.enabled = false;
		button.SetSprite ("freeCoinsSticker");
		button.visibleSize = new Vector2 (95f, 95f);
		button.borderTop = 0;
		button.borderBottom = 0;
		button.borderLeft = 0;
		button.borderRight = 0;
		button.transform.localPosition = new Vector3 (232, button.transform.localPosition.y, button.transform.localPosition.z);
		button.Build ();
	}

	/// <summary>
	/// Deactivates the whole panel and hands control to the owning screen's own buttons.
	/// </summary>
	public virtual void setNextButton () {
		gameObject.SetActive (false);

		if (comparisonScreen) {
			comparisonScreen.actionButton.setWaitingForPlayers ();
			comparisonScreen.actionButton.setEnabled (true);
			comparisonScreen.actionButton.show ();
		} else {
			levelUpScreen.enableButtons ();
		}
	}

	public virtual void onInitDone () {
		isInitDone = true;
		// If the XP animation already finished, init completing now shows the panel; the opposite
		// order is handled in onXpAnimationComplete.
		if (isXpAnimationDone && config.winnerPlayerNumber == -1) {
			show ();
		}
	}

	public virtual void show () {
		// In the Comparison scene with a level-up pending, the panel is replaced by the next
		// button and does not animate.
		if (config.levelupPending && Application.loadedLevelName == "Comparison") {
			setNextButton ();
			return;
		}
		{
			Vector3 animPosition;
			animPosition = new Vector3 ();

			AudioSource.PlayClipAtPoint (panelAppearSound, Camera.mainCamera.transform.position);

			// The target is the current y plus the offset. For example, resting at y -400 with an
			// offset of 250 gives a target of -150.
			animPosition = transform.localPosition;
			animPosition.y = animPosition.y + appearanceOffset;

			activeAnimation = HOTween.To (transform, animationTime, new TweenParms ().Prop ("localPosition", animPosition).OnComplete (delegate() {
				EventManager.trigger ("suggestionAnimationDone");
			}));

			// The message sent has the form
			// {"what":"suggestionDisplayed","data":{"suggestionType":type,"id":participantId}}.
			JSONClass message_displayed = new JSONClass ();
			message_displayed ["what"] = new JSONData ("suggestionDisplayed");
			message_displayed ["data"] = new JSONClass ();
			message_displayed ["data"] ["suggestionType"] = new JSONData (suggestionLogic.currentSuggestionType.ToString ());
			message_displayed ["data"] ["id"] = new JSONData (suggestionLogic.participantId);
			WebViewObject.send (message_displayed);

			isShowing = true;
		}
	}

	public virtual void hide () {
		// Snaps only y back to the resting value, with no animation; x and z are kept.
		transform.localPosition = new Vector3 (transform.localPosition.x, originalPosition.y, transform.localPosition.z);
		isShowing = false;
	}

	/// <summary>
	/// Polls fbConnector once per frame until userData is non-null and has a non-empty firstName.
	/// After more than 3 seconds of accumulated frame time it switches to the next button, and
	/// action and onInitDone never run. If userData already holds a named user, the loop is skipped
	/// and id is not looked up.
	/// </summary>
	public virtual IEnumerator getUserData (string id) {
		float waitTime = 0;
		while (userData == null || userData.firstName == string.Empty) {
			yield return null;
			waitTime += Time.deltaTime;
			if (waitTime > 3f) {
				Debug.LogError ("Timed out while waiting for userData or user name");
				setNextButton ();
				yield break;
			}
			userData = fbConnector.getUserDataById (id);
		}

		// The stored setter fills the panel first, so onInitDone can then show complete content.
		action.Call (new object[0]);
		onInitDone ();
	}

	public virtual void onXpAnimationComplete () {
		isXpAnimationDone = true;
		// Counterpart of onInitDone: whichever of the two runs last triggers show.
		if (isInitDone && config.winnerPlayerNumber == -1) {
			show ();
		}
	}

	public virtual void onSuggestionButtonClick () {
		// The enum name is used both in the event name, for example "NudgeSuggestionAccepted", and
		// in the webview message.
		string suggestionType = suggestionLogic.currentSuggestionType.ToString ();

		//set pending reward	
		if (suggestionLogic.reward != 0 && suggestionLogic.reward != null) {
			// A nonzero reward is parked in config as pending.
			config.pendingReward = suggestionLogic.reward;
		}

		hide ();
		// The panel hides and the spinner shows while the accepted action proceeds.
		spinner.SetActive (true);

		EventManager.trigger (suggestionType + "SuggestionAccepted");

		JSONClass buttonClicked = new JSONClass ();
		WebViewObject.send ("suggestionAccepted", new JSONData (suggestionType));

		// MyTurn triggers "comparisonAd". Nudge relays
		// {"what":"nudge","recipientId":participantId} to the server and reloads the next
		// suggestion in place through updateByType. Every other type returns to the session list
		// through whichever screen exists.
		if (suggestionLogic.currentSuggestionType == SuggestionTypes.MyTurn) {
			EventManager.trigger ("comparisonAd");
		} 
		else if(suggestionLogic.currentSuggestionType == SuggestionTypes.Nudge) {
			buttonClicked = new JSONClass ();
			buttonClicked ["what"] = new JSONData ("nudge");
			buttonClicked ["recipientId"] = new JSONData (suggestionLogic.participantId);
			WebViewObject.send ("relayToServer", buttonClicked);
			updateByType ();
		
		} else {	
			if (comparisonScreen) {
				comparisonScreen.returnToSessionList ();
			} else {
				levelUpScreen.returnToSessionList ();
			}
		}
	}
}
