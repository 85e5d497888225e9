/*
 * Turns a touch-and-drag on the current player's moonster into a slingshot pull. Update watches
 * speed to decide when the moonster has stopped, then handles drag start, cancel and release.
 * While dragging, it stretches the tail, turns the body away from the touch, zooms the camera and
 * updates a guide. On release with a stretched tail, onPull turns the stretch into a force, spends
 * a pull and fires events. tailOriginalXDimension, tailOriginalWidth and
 * initialTailCirclesPosition are captured in Start and are the baseline that every tail resize and
 * force calculation scales from.
 */
using UnityEngine;
using System.Collections;

public partial class DragToMove : MonoBehaviour {
	
	public AudioClip[] touchSound;
	public AudioClip dragSound;
	
    public float maxTailWidth;
    public float forceFactor;
    public float TouchTolerance;
    public float minimalVelocity;
    /// <summary>
    /// Counts consecutive frames below minimalVelocity; reset whenever the body moves again or a
    /// pull starts.
    /// </summary>
    public int framesNotMoving;
    public float slowThreshold;
    public float simpleGuideFactor;
    public float tailOriginalXDimension;
    public float tailOriginalWidth;

	
	public Guide guide;
	private Config config;
	private HudManager hudManager;
	
	private Transform tail;
	private tk2dBaseSprite tailSprite;
	private Transform tailCircles;
	private Vector3 initialTailCirclesPosition;
	private tk2dSprite sprite;
	private bool draggingTail;
	private Moonster moonster;
	private ReplayRecorder replayRecorder;
	private ReplayManager replayManager;
	private tk2dCamera mainCamera;
	private ZoomAndPan zoomAndPan;
	private bool postPull;
	/// <summary>
	/// Makes sure "removeHalfPull" fires once per drag; cleared again by a restore or by a
	/// completed pull.
	/// </summary>
	private bool removePullTriggered;
	
	private Transform tailShadow;
	public virtual bool isDragging {
		get {
			return draggingTail;
		}
	}
	private tk2dBaseSprite simpleGuide;
	private float simpleGuideOriginalWidth;
	public virtual void Start () {
		replayRecorder = (ReplayRecorder) GetComponent(typeof(ReplayRecorder));
		replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));
		mainCamera = (tk2dCamera) Camera.main.GetComponent(typeof(tk2dCamera));
		zoomAndPan = (ZoomAndPan) mainCamera.GetComponent(typeof(ZoomAndPan));			
		config = (Config) FindObjectOfType(typeof(Config));
		// Overrides are applied after the references are found but before TouchTolerance is copied
		// to the sprite, so a config value for it takes effect.
		config.applyOverrides(this);
		hudManager = (HudManager) FindObjectOfType(typeof(HudManager));
		moonster = (Moonster) GetComponent(typeof(Moonster));
		sprite = (tk2dSprite) GetComponent(typeof(tk2dSprite));
		sprite.TouchTolerance = TouchTolerance;
		tail = transform.FindChild("Tail");
		tailSprite = (tk2dBaseSprite) tail.GetComponent(typeof(tk2dBaseSprite));
		tailCircles = tail.transform.FindChild("TailCircles");
		tailShadow = tail.transform.FindChild("shadow");
		initialTailCirclesPosition = tailCircles.localPosition;
		// Baseline tail length in sprite units; a tail is counted as stretched only while
		// visibleSize.x exceeds this.
		tailOriginalXDimension = tailSprite.visibleSize.x;
		// The smaller bounds side is taken as the unstretched tail width in world units, which is
		// the lower clamp for drag length.
		tailOriginalWidth = Mathf.Min(tailSprite.renderer.bounds.size.x, tailSprite.renderer.bounds.size.y);
	}
	
	public virtual void Update () {
		float velocity = rigidbody.velocity.magnitude;
		 
		// postPull is set at the end of onPull, so "onPullComplete" fires on the first Update
		// after the pull coroutine finishes.
		if (postPull) {
			postPull = false;
			EventManager.trigger("onPullComplete");
		}
		
		if (velocity < minimalVelocity) {
			framesNotMoving++;
			// Two slow frames in a row are needed, so a single slow frame at the top of an arc
			// does not end the move.
			if (moonster.moving && framesNotMoving >= 2) {
				moonster.stop();
				EventManager.trigger("moonsterNotMoving" + this.transform.parent.name);
				moonster.moving = false;
				showTail();
				framesNotMoving = 0;
			}
		} else {
			moonster.moving = true;
			framesNotMoving = 0;
		}
		
		if (velocity < slowThreshold) {
			moonster.isSlow = true;
		} else {
			moonster.isSlow = false;
		}
		// Speed tracking runs for every moonster; input handling below only runs for the current
		// player.
		if (!moonster.isCurrentPlayer) {
			return;
		}
		// Overlay is shown or overview is active -> hide the HUD
		if (config.modalPopupActive || config.overviewActive) {
			if(hudManager) hudManager.setHudDisplayed(false);
		} else {
			// check for drag start
			if(Input.GetButton("Fire1") && replayManager != null && !replayManager.isPlaying) {
				// A second finger during a drag cancels it. draggingTail is cleared first so
				// resetTailLength(true) can fire "restorePull".
				if(draggingTail && Input.touchCount >= 2) {
					draggingTail = false;
					killGuide();
					resetTailLength(true);
				}
				else if (Input.GetMouseButtonDown(0) && sprite.IsTouching() && Input.touchCount < 2)
				{
					if(moonster.remainingPulls > 0 || moonster.inActionMode) {
						if(!draggingTail)
							AudioSource.PlayClipAtPoint(dragSound,Camera.mainCamera.transform.position);
						draggingTail = true;
						showTail();
						moonster.trail.gameObject.SetActive(false);
						moonster.playMoonsterAnimation("worried");
					} else {
						EventManager.trigger("touchAfterMovesEnded");
					}
				}
			} else if(Input.GetMouseButtonUp(0) && draggingTail) {
				moonster.playMoonsterAnimation("normal");
				draggingTail = false;
				killGuide();
				// Releasing an unstretched tail is treated as a cancel: the pulls are restored and
				// no force is applied.
				if(tailSprite.visibleSize.x > tailOriginalXDimension) {
					StartCoroutine(onPull());
				}
				else {
					resetTailLength(true);
				}
			}
			// check drag update
			if(draggingTail && ((replayManager != null && !replayManager.isPlaying) || config.tutorial)) {
				if(hudManager) hudManager.setOpacity(false);
				if(!config.tutorial && moonster.hasPowerup(PowerupTypes.BulletTime)) activateBulletTime();
				// Length in world units from the body to the touch, measured from the tail's
				// attachment offset.
				float length = sprite.GetDistanceFromTouch()+tail.localPosition.x;
				
				LookAwayFrom(sprite.GetTouchPoint());
				if(!removePullTriggered) {
					removePullTriggered = true;
					EventManager.trigger("removeHalfPull");
				}
				// Near the screen edge the tail snaps back to its base length (without
				// "restorePull", since still dragging) instead of growing.
				if(((FenralinInteractiveObject) mainCamera.GetComponent(typeof(FenralinInteractiveObject))).GetTouchDistanceFromScreenEdge() > config.camera_screenMargins) {
					//resize tail
					float newWidth = Mathf.Clamp(length, tailOriginalWidth, maxTailWidth);
					
					// Scales the sprite length by the same ratio as the clamped width. For
					// example, with tailOriginalWidth 40, tailOriginalXDimension 1 and length 100
					// (under maxTailWidth), the new x size is 2.5 and the circles move 2.5 times
					// as far out.
					float newTailXDimension =  tailOriginalXDimension * newWidth / tailOriginalWidth;
					float newZoomFactor;
					tailSprite.visibleSize = new Vector3(newTailXDimension, tailSprite.visibleSize.y, tailSprite.visibleSize.z);
					tailCircles.localPosition = initialTailCirclesPosition * newWidth / tailOriginalWidth;
					
	 				Vector3 center = new Vector3(mainCamera.TargetResolution.x/2, mainCamera.TargetResolution.y/2, -10);
					Vector3 mousePosition = Input.mousePosition;					
					float distanceFromCenter = Vector2.Distance(center, mousePosition);
					// Usable radius for zooming: half the target width minus the screen margin,
					// shrunk by the dead-zone share and 5%.
					float zoomInBorder = (mainCamera.TargetResolution.x/2 - config.camera_screenMargins) * (1 - config.camera_pullToZoomDeadZone_precent/100) * 0.95f;
					// Touch distance outside the central dead zone, clamped so that distanceRatio
					// stays within 0..1.
					float clampedDistanceFromCenter = Mathf.Clamp(distanceFromCenter - (config.camera_pullToZoomDeadZone_precent/100 * (mainCamera.TargetResolution.x/2)), 0, zoomInBorder);
					float distanceRatio = clampedDistanceFromCenter / zoomInBorder;
					
					float usedMinPlayZoom = Mathf.Max(config.camera_minPullToZoom, zoomAndPan.minPlayZoom);
					float zoomRange = Mathf.Max(zoomAndPan.maxAutoZoom - usedMinPlayZoom, 0);
					// Farther touches zoom out. For example, with maxAutoZoom 1, an effective
					// minimum of 0.5 and a ratio of 0.5, the zoom is 0.75. The range is floored at
					// 0 so the zoom never goes above maxAutoZoom.
					newZoomFactor = zoomAndPan.maxAutoZoom - distanceRatio * zoomRange;
					
					mainCamera.ZoomFactor = newZoomFactor;
				}
				else {
					resetTailLength(true);
				}
				
				if(config.showSimpleGuide) {
					if(tailSprite.visibleSize.x > tailOriginalXDimension) {
						updateGuide();
					}
					else {
						killGuide();
					}
				}
			}
			else
			{
				if(hudManager) hudManager.setOpacity(true);
			}
			
			// hide hud if pull is active
			if(draggingTail || moonster.moving || moonster.remainingPulls == 0 || CoachManager.getCurrentCoach()) {
				if(hudManager) hudManager.setHudDisplayed(false);
			} else {
				if(hudManager) hudManager.setHudDisplayed(true);
			}
		}
	}
	
	public virtual void resetTailLength(bool restore) {
		if(!config.tutorial && moonster.hasPowerup(PowerupTypes.BulletTime)) deActivateBulletTime();
		// "restorePull" only fires if this drag had already fired "removeHalfPull" and the drag
		// has ended. onPull passes false because that pull is being spent.
		if(restore && removePullTriggered && !draggingTail) {
			removePullTriggered = false;
			EventManager.trigger("restorePull");
		}
		tailSprite.visibleSize = new Vector3(tailOriginalXDimension, tailSprite.visibleSize.y, tailSprite.visibleSize.z);
		tailCircles.localPosition = initialTailCirclesPosition;
	}
	
	// BulletTime: the game runs in slow motion while the tail is being aimed.
	public virtual void activateBulletTime() {
		TimeManager.setSlowMotion(true);
	}
	
	public virtual void deActivateBulletTime() {
		TimeManager.setSlowMotion(false);
	}
	
	public virtual IEnumerator onPull() {
		rigidbody.velocity = Vector3.zero;
		framesNotMoving = 0;
		// Stretch in sprite units times the base world width. For example, a stretch from 1 to 2.5
		// with a width of 40 gives 60, which is then scaled by forceFactor.
		float tailLengthChange = (tailSprite.visibleSize.x-tailOriginalXDimension) * tailOriginalWidth;
		// The local right axis points away from the touch (see LookAwayFrom), so the force
		// launches opposite to the drag.
		Vector3 moonsterDirection = transform.rotation * Vector3.right;
		Vector3 force = moonsterDirection * tailLengthChange * forceFactor;
		int angle = (int) transform.eulerAngles.z;
		Vector3 position = transform.localPosition;
		// The force is computed first, because resetting the tail erases the stretch it is based
		// on.
		resetTailLength(false);
		EventManager.trigger("removePull");
		rigidbody.AddForce(force);
		moonster.moving = true;
		if(replayRecorder) {
			// The replay step gets the angle (truncated to an int) and the position taken before
			// the force was applied.
			StartCoroutine(replayRecorder.createStep(ReplayEventTypes.dragTail, rigidbody, angle, position));
		}
		// Waits one frame before the sound, the pull count, hiding the tail and the "move" event.
		yield return null;
		AudioSource.PlayClipAtPoint(moonster.pullSounds[Random.Range(0, moonster.pullSounds.Length)],Camera.mainCamera.transform.position, moonster.vocalsVolume);
		// Action mode pulls are free; otherwise one pull is spent.
		if(!moonster.inActionMode) moonster.remainingPulls -= 1;
		postPull = true;
		hideTail();
		moonster.trail.gameObject.SetActive(true);
		removePullTriggered = false;
		UnityScript.Lang.Array triggerParams = new UnityScript.Lang.Array();
		triggerParams.Push(force.magnitude);
		EventManager.trigger("move", triggerParams);
	}
	
	public virtual void LookAwayFrom(Vector3 point) {
		// Angle of the vector from the touch point to this body, so the x axis is turned to face
		// away from the finger.
		float angle = Mathf.Atan2(transform.position.y - point.y, transform.position.x - point.x) * 180 / Mathf.PI;
		Vector3 newRotation = transform.eulerAngles;
		newRotation.z = angle;
		transform.eulerAngles = newRotation;
	}
	
	
	public virtual void hideTail() {
		tail.renderer.enabled = false;
		tailCircles.renderer.enabled = false;
		tailShadow.renderer.enabled = false;
	}
	
	public virtual void showTail() {
		tail.renderer.enabled = true;
		tailCircles.renderer.enabled = true;
		tailShadow.renderer.enabled = true;
	}
	
	public virtual void createGuide() {
		if(config.showSimpleGuide) {
			// The simple guide is a child of this body, offset along x and turned 270°, so it
			// rotates with the aim and points along the launch direction.
			GameObject guideGO = Instantiate(Resources.Load("SimpleGuide") as GameObject) as GameObject;
			simpleGuide = (tk2dBaseSprite) guideGO.GetComponent(typeof(tk2dBaseSprite));
			simpleGuide.transform.parent = transform;
			simpleGuide.transform.localPosition = new Vector3(30, 0, 0.1f);
			simpleGuide.transform.localEulerAngles = new Vector3(simpleGuide.transform.localEulerAngles.x, simpleGuide.transform.localEulerAngles.y, 270);
			simpleGuide.color = moonster.appearance.primaryBodyColor;
			float transparency = 0.5f;
			var newColor = simpleGuide.color;
			newColor.a = transparency;
			simpleGuide.color = newColor;
			simpleGuideOriginalWidth = simpleGuide.visibleSize.y;
		} else {
			GameObject guideGO = Instantiate(Resources.Load("Guide") as GameObject) as GameObject;
			guide = (Guide) guideGO.GetComponent(typeof(Guide));
			// The full guide is parented to this object's parent, not to the body, so it does not
			// inherit the body's rotation.
			guide.transform.parent = transform.parent;
		}
	}
	public virtual void updateGuide() {
		float tailLengthChange = 0;
		// The full guide always gets the force of a fully stretched tail, whatever the current
		// drag length.
		tailLengthChange = tailOriginalXDimension * (maxTailWidth - tailOriginalWidth);
		Vector3 moonsterDirection = Vector3.zero;
		moonsterDirection = transform.rotation * Vector3.right;
		
		if(config.showSimpleGuide) {
			if(!simpleGuide) createGuide();
			// The simple guide grows with the tail but is never shorter than 80.
			float newGuideLength = Mathf.Max(80,tailSprite.visibleSize.x*simpleGuideFactor);
			simpleGuide.visibleSize = new Vector3(simpleGuide.visibleSize.x, newGuideLength, simpleGuide.visibleSize.z);
		} else {
			if(!guide) createGuide();
			moonsterDirection = transform.rotation * Vector3.right;
			guide.updateForce(moonsterDirection * tailLengthChange * forceFactor);
		}
	}
	public virtual void killGuide() {
		// Only the guide type selected by the current config is destroyed.
		if(config.showSimpleGuide) {
			if(simpleGuide) {
				Destroy(simpleGuide.gameObject);
				simpleGuide = null;
			}
		} else {
			if(guide) {
				Destroy(guide.gameObject);
				guide = null;
			}
		}
	}
}
