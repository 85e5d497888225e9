/*
 * Shows an off-screen marker for another player's moonster. The hud finds the Moonster among its
 * parent's children and tracks it through TrackingHud. While enabled, it hides whenever that
 * moonster is inside the viewport; when the moonster leaves, it reappears and rotates its
 * background to point at it. Subscriptions made in Start tie enable and disable to the hud and
 * score events, and recolor the background once the appearance loads. setPlayerNumber tints the
 * background with the moonster's body color and asks the Facebook connector to load the player's
 * picture onto this transform.
 */
using UnityEngine;
using System;

public class PlayerHud : MonoBehaviour {
	
	public TrackingHud placeHolderTrackingHud;
	
	private Config config;
	private ReplayManager replayManager;
	private Moonster _moonster;
	private int playerNumber;
	private string userId;
	private TrackingHud trackingHud;
	private KeepInViewport keepInViewport;
	private GameObject background;
	private TrackingHud backgroundTrackingHud;
	private Texture2D texture;
	private tk2dSprite sprite;
	private tk2dSprite backgroundSprite;
	private tk2dSprite placeHolderSprite;
	
	private bool isShowing = false;
	private bool isEnabled = false;
	
	public virtual void Start () {
	
		config = (Config) FindObjectOfType(typeof(Config));
		// In tutorial mode the hud object is deactivated, so its Update no longer runs.
		if (config.tutorial) gameObject.SetActive(false);
		
		replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));
		trackingHud = (TrackingHud) GetComponent(typeof(TrackingHud));
		keepInViewport = (KeepInViewport) GetComponent(typeof(KeepInViewport));
		background = transform.Find("PlayerHudBackground").gameObject;
		backgroundTrackingHud = (TrackingHud) background.GetComponent(typeof(TrackingHud));
		backgroundSprite = (tk2dSprite) background.GetComponent(typeof(tk2dSprite));
		
		// The moonster is a sibling found through the parent. When none exists, no events are
		// subscribed, show never reveals the hud and Update does nothing.
		_moonster = (Moonster) transform.parent.GetComponentInChildren(typeof(Moonster));
		
		if (_moonster != null) {
		
			EventManager.subscribe("showHud", enable, this);
			EventManager.subscribe("hideHud", disable, this);
			
			EventManager.subscribe("showScores", enable, this);
			EventManager.subscribe("hideScores", disable, this);

			EventManager.subscribe("apperanceLoaded", onAppearanceLoaded, this);
			
			((TrackingHud) GetComponent(typeof(TrackingHud))).setTrackedObject(_moonster.gameObject);
			setPlayerNumber(_moonster.playerNumber);
			
			// Starts hidden when pictures are off, and show also checks showPics, so later enable
			// calls keep it hidden.
			if (!config.showPics) hide();
		}
	}
	
	public virtual void enable() {
		// The current player never gets a marker for itself. A hud with no moonster is still
		// marked enabled, though show will not reveal it.
		if (!_moonster || !_moonster.isCurrentPlayer) {
			isEnabled = true;
			show();
		}
	}
	
	public virtual void disable() {
		isEnabled = false;
		hide();
	}
	
	public virtual void setLarge() {
		trackingHud.screenOffset = new Vector3(0, 95, -2);
		trackingHud.initialSize = new Vector3(1, 1, 1);
		keepInViewport.isEnabled = true;
		backgroundTrackingHud.initialSize = new Vector3(1.4f, 1.4f, 1);
		if (placeHolderTrackingHud) placeHolderTrackingHud.initialSize = new Vector3(0.95f, 0.95f, 1);
	}
	
	public virtual void setSmall() {
		trackingHud.screenOffset = new Vector3(0, 77, -2);
		trackingHud.initialSize = new Vector3(0.6f, 0.6f, 1);
		keepInViewport.isEnabled = false;
		backgroundTrackingHud.initialSize = new Vector3(0.84f, 0.84f, 1);
		if (placeHolderTrackingHud) placeHolderTrackingHud.initialSize = new Vector3(0.6f, 0.6f, 1);
	}
	
	public virtual void setTransparency(float alpha) {
	
		if (config.transparentPics) {
			if (sprite != null) {
				var spriteColor = sprite.color;
				spriteColor.a = alpha;
				sprite.color = spriteColor;
			}
			
			var backgroundColor = backgroundSprite.color;
			backgroundColor.a = alpha;
			backgroundSprite.color = backgroundColor;
			
			
			if ((placeHolderSprite == null) && placeHolderTrackingHud) placeHolderSprite =  (tk2dSprite) placeHolderTrackingHud.GetComponent(typeof(tk2dSprite));
			if (placeHolderSprite) {
				var placeHolderColor = placeHolderSprite.color;
				placeHolderColor.a = alpha;
				placeHolderSprite.color = placeHolderColor;
			}
		}
	}
	
	public virtual void setPlayerNumber(int playerNumber) {
		this.playerNumber = playerNumber;

		// Relies on _moonster being set, which Start only guarantees on the path that calls this
		// method.
		backgroundSprite.color = _moonster.appearance.primaryBodyColor;

		var userData = (UserData) GetComponent(typeof(UserData));
		userData.fbUserId = replayManager.getFbUserIdByPlayerNumber(this.playerNumber);		
		// Only an actual user id starts the picture download. Null, empty, and the two fixed ids
		// "loggedInPlayer" and "rival" are skipped.
		if (userData.fbUserId != null && userData.fbUserId != String.Empty && userData.fbUserId != "loggedInPlayer" && userData.fbUserId != "rival") {
			StartCoroutine(((FacebookConnector) FindObjectOfType(typeof(FacebookConnector))).displayPlayerImage(userData.fbUserId, transform, new Vector3(1,1,1), this));
		}
	}
	
	public virtual void onAppearanceLoaded() {
		if (backgroundSprite) backgroundSprite.color = _moonster.appearance.primaryBodyColor;
	}
	
	public virtual void show() {
		// Every condition must hold to reveal the hud, while hide below acts unconditionally, so
		// an open overview or the current player keeps it hidden.
		if (_moonster != null && !_moonster.isCurrentPlayer && config.showPics && !config.overviewActive) {
			Component[] renderers = GetComponentsInChildren(typeof(Renderer));
			foreach (Renderer i in renderers) i.gameObject.renderer.enabled = true;
			gameObject.renderer.enabled = true;
			isShowing = true;
		}
	}
	
	public virtual void hide() {
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		foreach (Renderer i in renderers) i.gameObject.renderer.enabled = false;
		gameObject.renderer.enabled = false;
	
		isShowing = false;
	}
	
	public virtual void Update () {
		if (_moonster != null) {
			// Disables first when this moonster has become the current player, so the visibility
			// checks below are skipped in the same frame.
			if (_moonster.isCurrentPlayer && isEnabled) {
				disable();
			}
			
			if (isEnabled) {
				// Toggles only on a change of state, hidden while the moonster is on screen and
				// shown while it is off screen, so renderers are not switched every frame.
				if (isShowing && _moonster.isInViewPort()) hide();
				else if (!isShowing && !_moonster.isInViewPort()) show();
			
				pointAtMoonster();
			}
		}
	}
	
	public virtual void pointAtMoonster() {
		// Angle of the vector from the moonster to the hud, in degrees. For a hud straight above
		// the moonster (dx 0, dy positive) it is 90, and that becomes the background's z rotation.
		float angle = Mathf.Rad2Deg * Mathf.Atan2(transform.position.y - _moonster.transform.position.y, transform.position.x - _moonster.transform.position.x);
		var eulerAngles = background.transform.eulerAngles;
		eulerAngles.z = angle;
		background.transform.eulerAngles = eulerAngles;
		
	}

}
