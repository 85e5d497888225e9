/*
 * Shows a text bubble beside a tracked object, picks a medium or large background sprite by text
 * length, and points it left or right. Its TrackingHud components place the bubble and its text by
 * offsets that Awake records once and layout re-rotates whenever the direction or tilt changes.
 * When the current player's Moonster stays inside the bubble's own trigger or its bottom child's
 * trigger, the bubble tilts 45 degrees once to get out of the way. Optional animation moves the
 * screen offset back and forth with HOTween, and global events hide the bubble or shift the
 * tracked object's z for a light box.
 */
using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

[Serializable]
public class Annotation : MonoBehaviour
{
    /// <summary>
    /// Static, so every annotation shares it; the first Awake that finds it null looks up the
    /// scene's Config.
    /// </summary>
    [NonSerialized]
    public static Config config;

	/// <summary>
	/// fitText switches to the large sprite only when the text length is strictly greater than
	/// this.
	/// </summary>
	public int numberOfCharactersForLargeSprite;
    public TrackingHud trackingHud;

    public bool isShowing;
    public bool shouldAnimate;
    public AnnotationDirections direction = AnnotationDirections.Auto;

    private bool isAnimating;
    private tk2dBaseSprite background;
    private tk2dTextMesh textHolder;
    private TrackingHud textTrackingHud;
    private KeepInViewport trackedObjectKeepInViewport;

    /// <summary>
    /// Once either flag is set, onTriggerDetected ignores later triggers; layout reads them to add
    /// the 45-degree tilt.
    /// </summary>
    public bool rotatedClockwise;
    public bool rotatedCounterClockwise;
    private int originalRotation;
    private int originalTextRotation;
    /// <summary>
    /// Kept unrotated so layout rotates these base values each time instead of rotating
    /// already-rotated offsets.
    /// </summary>
    private Vector2 originalWorldOffset;
    private Vector2 originalTextScreenOffset;
    private Vector3 originalScreenOffset;

    private Transform bottomCollider;
    private float originalBottomColliderOffsetX;

    private bool isHighlighted = false;
    /// <summary>
    /// The z value showLightBox replaces and hideLightBox puts back.
    /// </summary>
    private float highlightedObjectZIndex = 0;

    /// <summary>
    /// The tween leg currently running, so hide can kill it mid-cycle.
    /// </summary>
    private Tweener activeAnimation;

    public virtual void Awake()
    {
        if(!config) config = (Config)FindObjectOfType(typeof(Config));

        background = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
        textHolder = (tk2dTextMesh)GetComponentInChildren(typeof(tk2dTextMesh));
        trackingHud = (TrackingHud)GetComponent(typeof(TrackingHud));

        // The text's own TrackingHud follows this bubble, not the target, so the text moves with
        // the bubble.
        textTrackingHud = (TrackingHud)textHolder.GetComponent(typeof(TrackingHud));
        textTrackingHud._trackedObject = gameObject;

        // Save original rotations and offsets for rotation later
        originalRotation = (int)transform.localEulerAngles.z;
        originalTextRotation = (int)textHolder.transform.localEulerAngles.z;
        originalWorldOffset = trackingHud.worldOffset;
        originalTextScreenOffset = textTrackingHud.screenOffset;
        originalScreenOffset = trackingHud.screenOffset;

        // Optional child; its x offset is saved so layout can mirror it when facing left.
        bottomCollider = transform.Find("bottomCollider");
        if (bottomCollider)
            originalBottomColliderOffsetX = bottomCollider.GetComponent<TrackingHud>().screenOffset.x;

        // Starts hidden; the renderers stay disabled until the show coroutine turns them on.
        hide();
    }

    public virtual void Start()
    {
        EventManager.subscribe("hideOverlay", new CallableAction(this.hide), this);
        EventManager.subscribe("showLightBox", new CallableAction(this.showLightBox), this);
        EventManager.subscribe("hideLightBox", new CallableAction(this.hideLightBox), this);
    }

    public virtual void Update()
    {
        // animate leaves isAnimating false while the tracked object is outside the viewport, so
        // this retries every frame until it is visible.
        if (isShowing && shouldAnimate && !isAnimating)
            animate();
    }

    public virtual void OnTriggerStay(Collider other)
    {
        onTriggerDetected(other, false);
    }

    public virtual bool facingLeft
    {
        get { return direction == AnnotationDirections.Left; }
    }

    public virtual void onTriggerDetected(Collider other, bool obstructingHud)
    {
        if (rotatedCounterClockwise || rotatedClockwise)
            return;

        // Only the current player's Moonster counts, and nothing counts while the overview is
        // active.
        if (config.overviewActive || other.GetComponent(typeof(Moonster)) == null || ((Moonster)other.GetComponent(typeof(Moonster))).isCurrentPlayer == false)
            return;

        // A bottom-collider hit while facing left, or a hit on the bubble itself while facing
        // right, tilts counter-clockwise; the other two cases tilt clockwise.
        if ((obstructingHud && facingLeft) || (!obstructingHud && !facingLeft))
        {
            Debug.Log("obstructingHud = " + obstructingHud + ", rotate counter-clockwise");
            rotatedCounterClockwise = true;
        }
        else
        {
            Debug.Log("obstructingHud = " + obstructingHud + ", rotate clockwise");
            rotatedClockwise = true;
        }

        layout();
    }

    public virtual void layout()
    {
        // The base angle is 180 for left and 0 for right; the tilt is added afterwards, so facing
        // left and rotated clockwise ends at 135.
        if (facingLeft)
        {
            // Rotate first so all the other stuff is relative to the rotated object
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 180);
            textHolder.transform.localEulerAngles = new Vector3(textHolder.transform.localEulerAngles.x, textHolder.transform.localEulerAngles.y, 180);

            if (bottomCollider)
                bottomCollider.GetComponent<TrackingHud>().screenOffset.x = originalBottomColliderOffsetX * -1;
        }
        else
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0);
            textHolder.transform.localEulerAngles = new Vector3(textHolder.transform.localEulerAngles.x, textHolder.transform.localEulerAngles.y, 0);
        }

        // After the tilt, the stored offsets are rotated by the final rotation, so an offset of
        // (10, 0) becomes (-10, 0) at 180 degrees.
        if (rotatedClockwise)
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, transform.localEulerAngles.z - 45);
        }
        else if (rotatedCounterClockwise)
        {
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, transform.localEulerAngles.z + 45);
        }

        // Rotate the original offset by the current rotation
        trackingHud.worldOffset = transform.localRotation * (Vector3)originalWorldOffset;

        // Rotate the original offset by the current rotation
        trackingHud.screenOffset = transform.localRotation * originalScreenOffset;

        // Rotate the original offset by the current rotation
        textTrackingHud.screenOffset = transform.localRotation * originalTextScreenOffset;
    }

    public virtual void fitText()
    {
        if (textHolder.text.Length > numberOfCharactersForLargeSprite)
            background.SetSprite("annotation_L");
        else
            background.SetSprite("annotation_M");
    }

    public virtual void animate() {
        // Cleared first, so a call made while the target is off screen leaves the loop stopped and
        // lets Update retry.
        isAnimating = false;
        if (shouldAnimate) if (trackedObjectKeepInViewport == null || trackedObjectKeepInViewport.isInViewPort()) {
            isAnimating = true;

            // The offset moves 25 units along the bubble's rotated x axis, toward its tail at 0
            // degrees and the other way at 180, then returns; each leg takes 0.5 seconds.
            Vector3 originalScreenOffsetRotated = transform.localRotation * originalScreenOffset;
            Vector3 rotatedMovementVector = (transform.localRotation * new Vector2(-25, 0));
            var movedOffset = originalScreenOffsetRotated + rotatedMovementVector;

            activeAnimation = HOTween.To(trackingHud, .5f, new TweenParms().Prop("screenOffset", movedOffset).OnComplete(delegate() {
                // The return leg restarts the cycle only while isAnimating holds, which hide
                // clears.
                activeAnimation = HOTween.To(trackingHud, .5f, new TweenParms().Prop("screenOffset", originalScreenOffsetRotated).OnComplete(delegate() {
                    if(isAnimating)
                        animate();
                }));
            }));
        }
    }
	
	public virtual void show(string text, bool faceLeft, Color color, bool animating)
    {
        // Sets an explicit direction, so the Auto choice in the show coroutine is skipped.
        if (faceLeft) direction = AnnotationDirections.Left; else direction = AnnotationDirections.Right;
		show(text, color, animating);
	}
	
    public virtual void show(string text, Color color, bool animating)
    {
        // Returns quietly when Awake found neither the sprite nor the text mesh.
        if (!background || !textHolder)
            return;

        textHolder.text = text;
        textHolder.Commit();
        shouldAnimate = animating;
        background.color = color;
        // The coroutine does the layout and reveal, and does nothing if the bubble is already
        // showing.
        StartCoroutine(show());
    }

    public virtual IEnumerator show()
    {
        if (!background || !textHolder || isShowing)
            yield break;

        if (direction == AnnotationDirections.Auto) {
			// In Auto mode, a target at or left of the screen center in world x gets Left,
			// otherwise Right; the chosen value then stays fixed.
			Vector3 screenCenter = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height) / 2);
			if (screenCenter.x >= trackingHud._trackedObject.transform.position.x) direction = AnnotationDirections.Left;
			else direction = AnnotationDirections.Right;
        }
        isShowing = true;

        // Sent before layout and before the renderers turn on.
        EventManager.trigger("showingAnnotation");

        fitText();
        layout();

        if (shouldAnimate)
        {
            if (trackingHud && trackingHud._trackedObject)
                trackedObjectKeepInViewport = trackingHud._trackedObject.GetComponent<KeepInViewport>();

            // When animating, the bubble stays invisible for this 0.25 second wait before the
            // renderers are enabled.
            yield return new WaitForSeconds(0.25f);

            // A hide() during the wait leaves the note hidden.
            if (!isShowing)
                yield break;

            animate();
        }

        // Enabled last, so the player never sees the bubble before it has been laid out.
        background.renderer.enabled = true;
        textHolder.renderer.enabled = true;
    }

    public virtual void hide()
    {
        isShowing = false;

        if (isAnimating)
        {
            if (activeAnimation != null) activeAnimation.Kill();
            isAnimating = false;
        }

        background.renderer.enabled = false;
        textHolder.renderer.enabled = false;
    }
    public virtual void showLightBox()
    {
        // When the bubble is hidden or already highlighted, this undoes any highlight instead of
        // applying one.
        if (isShowing && !isHighlighted)
        {
            GameObject trackedObject = trackingHud._trackedObject;
            var trackedHud = (TrackingHud)trackedObject.GetComponent(typeof(TrackingHud));

            // A target without a TrackingHud gets its world z lowered by 1; a target with one gets
            // its screen offset z lowered instead, for example 5 becomes 4.
            if (trackedHud == null)
            {
                highlightedObjectZIndex = trackedObject.transform.position.z; 
                trackedObject.transform.position = new Vector3(trackedObject.transform.position.x, trackedObject.transform.position.y, highlightedObjectZIndex - 1);
            }
            else
            {
                highlightedObjectZIndex = trackedHud.screenOffset.z;
                trackedHud.screenOffset.z = highlightedObjectZIndex - 1;
            }

            isHighlighted = true;
        }
        else
        {
            hideLightBox();
        }
    }

    public virtual void hideLightBox()
    {
        if (isHighlighted)
        {
            GameObject trackedObject = trackingHud._trackedObject;
            var trackedHud = (TrackingHud)trackedObject.GetComponent(typeof(TrackingHud));

            // Puts back the z value saved in showLightBox in the same place it was changed.
            if (trackedHud == null)
                trackedObject.transform.position = new Vector3(trackedObject.transform.position.x, trackedObject.transform.position.y, highlightedObjectZIndex);
            else
                trackedHud.screenOffset.z = highlightedObjectZIndex;

            isHighlighted = false;
        }
    }
}
