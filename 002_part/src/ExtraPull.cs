/*
 * Makes a pickup that gives the current moonster one extra pull when it touches it. Whether it can
 * be hit depends on available and on action mode: while both allow it, it sits on the Metallic
 * layer, otherwise on Disabled. A turn start records its position, and hiding it puts it back
 * there. Pickup plays the collecting animation, and the animation-complete callback disables it.
 * Overlay events shrink it and bring it forward in z until the overlay closes.
 */
using UnityEngine;
using Holoville.HOTween;

[ExecuteInEditMode()]
public class ExtraPull : MonoBehaviour {
	
	public AudioClip[] pickupSound;
	
	public bool isPowerup;
	private bool _available;
	public virtual bool available {
		get {
			return _available;
		}
		set {
			// Each assignment changes the collision layer right away through updateVisiblity.
			_available = value;
			updateVisiblity();
		}
	}
	
	private tk2dSpriteAnimator anim;
	
	private string overAnimation = "extra_pull_collecting";
	
	public Config config;
	
	
	private tk2dSprite sprite;

	private Color originalColor;	
	private Vector3 originalPosition;
	
	private bool inActionMode;
	private Vector3 originalScale;
	
	private float originalZIndex;
	
	public virtual void Awake () {
		EventManager.subscribe("showOverlay", onShowOverlay, this);
		EventManager.subscribe("powerupSelectedDone", onHideOverlay, this);
	}
	public virtual void Start () {
		config = (Config) FindObjectOfType(typeof(Config));
		anim = (tk2dSpriteAnimator) GetComponent(typeof(tk2dSpriteAnimator));
		
		anim.DefaultClipId = anim.GetClipIdByName(overAnimation);
		anim.AnimationCompleted = onAnimationComplete;
		
		sprite = (tk2dSprite) GetComponent(typeof(tk2dSprite));
		
		originalScale = sprite.visibleSize;
		
		originalZIndex = transform.localPosition.z;
		
		// Powerup variants start disabled and stay unavailable until something sets available.
		// Others become collectible at once.
		if(isPowerup) {
			gameObject.layer = LayerManager.Disabled;
		}
		else {
			gameObject.layer = LayerManager.Metallic;
			available = true;
		}
		
		EventManager.subscribe("turnStart", onTurnStart, this);
		
		
		
		EventManager.subscribe("actionModeStarted", delegate() {
			inActionMode = true;
			updateVisiblity();
		}, this);
		EventManager.subscribe("actionModeDeactivated", delegate() {
			inActionMode = false;
			updateVisiblity();
		}, this);
	}
	
	public virtual void onTurnStart() {
		originalPosition = transform.localPosition;
	}
	public virtual void OnRenderObject() {
		sprite.color = new Color(255,255,255,255);
	}
	
	public virtual void OnTriggerEnter(Collider other) {
		Moonster moonster = (Moonster) other.GetComponent(typeof(Moonster));
		// A pickup counts only while it is available, for the current player, below the per-turn
		// pull limit and outside action mode.
		if(available && moonster && moonster.isCurrentPlayer && moonster.remainingPulls < config.pullsPerTurn && !moonster.inActionMode) {
			// Cleared first, so further trigger contacts during the animation do not add more
			// pulls.
			available = false;
			anim.Play(overAnimation);
			AudioSource.PlayClipAtPoint(moonster.excitedSounds[Random.Range(0, moonster.excitedSounds.Length)], Camera.mainCamera.transform.position, moonster.vocalsVolume);
			AudioSource.PlayClipAtPoint(pickupSound[Random.Range(0, pickupSound.Length)],Camera.mainCamera.transform.position);

			moonster.remainingPulls += 1;
			EventManager.trigger("addPull");
			moonster.playMoonsterAnimation("yummy");
		}
	}

	public virtual void onAnimationComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip) {
		//hide extra pull
		gameObject.layer = LayerManager.Disabled;
		anim.StopAndResetFrame();
	}
	
	public virtual void onShowOverlay() {
		if(!config.tutorial) {
			sprite.visibleSize = new Vector3(0.7f, 0.7f, 1);
			// Moving one unit back in z while the overlay is shown puts the pickup in front.
			// onHideOverlay restores the stored z.
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, originalZIndex - 1);
		}
	}
	
	public virtual void onHideOverlay() {
		if(!config.tutorial) {
			sprite.color = originalColor;
			sprite.visibleSize = originalScale;
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, originalZIndex);
		}
	}
	
	public virtual void updateVisiblity() {
		if(available && !inActionMode) {
			gameObject.layer = LayerManager.Metallic;
		} else {
			gameObject.layer = LayerManager.Disabled;
			// A zero vector means no turn has started yet, so the position is left unchanged.
			if(originalPosition != Vector3.zero) transform.localPosition = originalPosition;
		}
	}
}
