/*
 * Drives the play camera each frame. It keeps the current player's Moonster centered, lets the
 * player pan by swiping and zoom by scroll wheel or pinch, and zooms out automatically until a
 * tutorial target is on screen, then eases back in up to maxAutoZoom. Update does nothing during
 * replay playback, or until onHideOverlayCoroutine has found the CurrentPlayer-tagged object. The
 * tutorial target is a KeepInViewport on the chosen object, cleared on onPullComplete or
 * coachDone.
 */
using UnityEngine;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class ZoomAndPan : MonoBehaviour
{
    /// <summary>
    /// Sets the ceiling for automatic zoom-in: the smallest of the last manual zoom, the zoom
    /// reached while revealing the target, and initialZoom. For example, 1.2, infinity and 1.0 give
    /// 1.0.
    /// </summary>
    public virtual float maxAutoZoom
    {
        get
        {
            return Mathf.Min(new float[]{this.lastManualZoomFactor,this.lastTargetZoomFactor,this.initialZoom});
        }
    }
    
    public float minZoom = 0;
    
    public float maxZoom = 0;
    
    public float initialZoom = 0;
    
    public virtual GameObject tutorialTarget
    {
        get
        {
            return this._tutorialTarget.gameObject;
        }
        // Reuses the object's KeepInViewport or adds one. Assigning null also resets
        // lastTargetZoomFactor to infinity, so it no longer caps maxAutoZoom.
        set
        {
            if (value)
            {
                this._tutorialTarget = ((KeepInViewport)(value.GetComponent(typeof(KeepInViewport))));
                if (!this._tutorialTarget)
                {
                    this._tutorialTarget = ((KeepInViewport)(value.AddComponent(typeof(KeepInViewport))));
                }
            }
            else
            {
                this._tutorialTarget = null;
                this.lastTargetZoomFactor = float.PositiveInfinity;
            }
        }
    }
    
    public float minPlayZoom = 0;
    
    public float autoZoomSpeed = 0;
    
    public float minimalSwipeLength = 0;
    
    public bool dragging = false;
    
    public tk2dCamera cameraComponent = default(tk2dCamera);
    
    public Tweener zoomAnimation = default(Tweener);
    
    public float lastManualZoomFactor = 0;
    
    /// <summary>
    /// Zoom reached while zooming out to bring the tutorial target into view; infinity means the
    /// target sets no cap.
    /// </summary>
    private float lastTargetZoomFactor = float.PositiveInfinity;
    
    private KeepInViewport _tutorialTarget = default(KeepInViewport);
    
    private GameObject currentMoonster = default(GameObject);
    
    private Vector3 initialWorldHitPoint = default(Vector3);
    
    private Vector3 initialScreenHitPoint = default(Vector3);
    
    private float initialDistance = 0;
    
    private float currentDistance = 0;
    
    private float initialScale = 0;
    
    private FenralinInteractiveObject interactiveObject = default(FenralinInteractiveObject);
    
    private ReplayManager replayManager = default(ReplayManager);
    
    private Config config = default(Config);
    
    private DragToMove moonsterDragToMove = default(DragToMove);
    
    private CameraShake cameraShake = default(CameraShake);
    
    private int touchCount = 0;
    
    private float lastTouchTime = 0;
    
    private bool isZoomed = true;
    
    private float lastPanTime = 0;
    
    private bool waitingToAutoCenter = false;
    
    private bool autoCenter = false;
    
    private RedoBuyButton redoButton = default(RedoBuyButton);
    
    private float minOverviewZoom = 0;
    
    public virtual void Start()
    {
        this.config = ((Config)(UnityEngine.Object.FindObjectOfType(typeof(Config))));
        this.replayManager = ((ReplayManager)(UnityEngine.Object.FindObjectOfType(typeof(ReplayManager))));
        this.cameraComponent = ((tk2dCamera)(this.GetComponent(typeof(tk2dCamera))));
        this.cameraShake = ((CameraShake)(this.GetComponent(typeof(CameraShake))));
        this.redoButton = ((RedoBuyButton)(UnityEngine.Object.FindObjectOfType(typeof(RedoBuyButton))));
        this.minOverviewZoom = ((OverviewLayer)(UnityEngine.Object.FindObjectOfType(typeof(OverviewLayer)))).overviewZoom;
        this.config.applyOverrides(this);
        // resetZoom runs after the overrides, so an overridden initialZoom is the one applied.
        resetZoom();
        EventManager.subscribe("onPullComplete", new Boo.Lang.RuntimeCallable(this, this,  "clearTutorialTarget"), this);
        EventManager.subscribe("coachDone", new Boo.Lang.RuntimeCallable(this, this,  "clearTutorialTarget"), this);
        EventManager.subscribe("hideOverlay", new Boo.Lang.RuntimeCallable(this, this,  "onHideOverlay"), this);
        EventManager.subscribe("powerupSelectedDone", new Boo.Lang.RuntimeCallable(this, this,  "onHideOverlay"), this);
    }
    
    private object clearTutorialTarget()
    {
        tutorialTarget=null;
        return null;
    }
    
    public virtual void onHideOverlay()
    {
        this.StartCoroutine(this.onHideOverlayCoroutine());
    }
    
    public virtual IEnumerator onHideOverlayCoroutine()
    {
        // The lookup waits 0.2 seconds. Until it completes, currentMoonster stays unset and Update
        // leaves the camera alone.
        yield return new WaitForSeconds(0.2f);
        this.currentMoonster = UnityEngine.GameObject.FindGameObjectWithTag("CurrentPlayer");
        this.moonsterDragToMove = ((DragToMove)(this.currentMoonster.GetComponent(typeof(DragToMove))));
    }
    
    public virtual void resetZoom()
    {
        this.cameraComponent.ZoomFactor = this.initialZoom;
        this.lastManualZoomFactor = this.cameraComponent.ZoomFactor;
    }
    
    public virtual bool isCoachTargetInView(bool increasedMargins)
    {
        // With no target assigned the check reports true, which allows both auto zoom-in and
        // panning.
        bool result = !this._tutorialTarget;
        if (!result)
        {
            result = this._tutorialTarget.isInViewPort(increasedMargins);
        }
        return result;
    }
    
    public virtual float boundZoom(float value)
    {
        return Mathf.Clamp(value, this.minZoom,this.maxZoom);
    }
    
    public virtual void Update()
    {
    	Vector2 center = default(Vector2);
        if (this.replayManager != null && !this.replayManager.isPlaying && this.currentMoonster != null)
        {
            this.interactiveObject = ((FenralinInteractiveObject)(this.GetComponent(typeof(FenralinInteractiveObject))));
            // While the target is outside the normal margins, the camera zooms out every frame by
            // dividing by camera_pullToZoomReduction_post1, killing any running tween first. With
            // a factor of 1.25, zoom 1.0 goes to 0.8, then 0.64, until the target is inside or
            // minZoom is reached. Panning is skipped on those frames.
            if (!isCoachTargetInView(false))
            {
                if (this.zoomAnimation!=null)
                {
                    this.zoomAnimation.Kill();
                }
                this.cameraComponent.ZoomFactor = boundZoom(this.cameraComponent.ZoomFactor/this.config.camera_pullToZoomReduction_post1);
                this.lastTargetZoomFactor = this.cameraComponent.ZoomFactor;
            }
            else if (this.config.camera_enablePanning)
            {
                float touchTime = Time.time;
                float dist = default(float);
                Vector3 touchPoint = this.interactiveObject.GetTouchPoint();
                // A press counts toward panning only with fewer than two touches, while the
                // Moonster is not being dragged, and while the redo button, if present, is not
                // being touched.
                if (Input.GetButton("Fire1")&&Input.touchCount < 2 && !this.moonsterDragToMove.isDragging && (!this.redoButton || (this.redoButton && !this.redoButton.isTouching)))
                {
                    // The start points are stored on the press frame. Dragging begins once the
                    // pointer has moved more than minimalSwipeLength screen pixels from where it
                    // went down.
                    if (Input.GetMouseButtonDown(0))
                    {
                        this.initialWorldHitPoint=touchPoint;
                        this.initialScreenHitPoint=Input.mousePosition;
                    }
                    dist=Vector3.Distance(this.initialScreenHitPoint,Input.mousePosition);
                    if (dist > this.minimalSwipeLength)
                    {
                        this.dragging=true;
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    this.dragging=false;
                }
                
                if (this.moonsterDragToMove.isDragging)
                {
                    this.waitingToAutoCenter=false;
                }
                if (this.dragging && Input.touchCount<2)
                {
                    this.autoCenter=false;
                    // Shifts the camera by the offset between the stored start point and the
                    // current touch point.
                    this.transform.position = this.transform.position + (this.initialWorldHitPoint - touchPoint);
                    this.lastPanTime=Time.time;
                    this.waitingToAutoCenter=true;
                }
                // Auto-centering resumes camera_panDelay seconds after the last pan frame; a
                // Moonster drag cancels the pending wait.
                if (this.waitingToAutoCenter && (touchTime > (this.lastPanTime + this.config.camera_panDelay)))
                {
                    this.autoCenter=true;
                    this.waitingToAutoCenter=false;
                }
                if (this.autoCenter && !this.moonsterDragToMove.isDragging)
                {
                    tk2dCamera cameraComponent = ((tk2dCamera)(this.GetComponent(typeof(tk2dCamera))));
                    Vector3 cameraPos = cameraComponent.transform.position;
                    float distanceToMoonster = Vector2.Distance(cameraPos, this.currentMoonster.transform.position);

                    // Stops once the camera is within one frame's step of the Moonster, so it does
                    // not step past it. Otherwise it moves toward it at camera_autoCenterSpeed
                    // units per second.
                    if (distanceToMoonster < this.config.camera_autoCenterSpeed * Time.deltaTime)
                    {
                        this.autoCenter=false;
                    }
                    else
                    {
                        Vector2 direction = (Vector2)(this.currentMoonster.transform.position - cameraPos);
                        cameraComponent.transform.position = cameraComponent.transform.position + (Vector3)(direction.normalized * this.config.camera_autoCenterSpeed * Time.deltaTime);
                    }
                }
            }
            if (!this.config.modalPopupActive)
            {
                bool zoomChanged = false;
                // Scrolling down multiplies the zoom by 0.9 and scrolling up by 1.1, on each frame
                // the axis is non-zero.
                if (!(Input.GetAxis("Mouse ScrollWheel") >= 0))
                {
                    this.cameraComponent.ZoomFactor=this.cameraComponent.ZoomFactor*0.9f;
                    zoomChanged=true;
                }
                else if (!(Input.GetAxis("Mouse ScrollWheel") <= 0))
                {
                    this.cameraComponent.ZoomFactor=this.cameraComponent.ZoomFactor*1.1f;
                    zoomChanged=true;
                }
                if (Input.touchCount == 2)
                {
                    this.currentDistance=Vector2.Distance(Input.GetTouch(0).position,Input.GetTouch(1).position);
                    // Pinch zoom scales the zoom held when the second finger landed by the ratio
                    // of finger distances. Starting at 200 pixels and zoom 1, spreading to 300
                    // pixels gives 1.5.
                    if (Input.GetTouch(1).phase == TouchPhase.Began)
                    {
                        this.initialDistance=this.currentDistance;
                        this.initialScale=this.cameraComponent.ZoomFactor;
                    }
                    else if (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(1).phase == TouchPhase.Moved)
                    {
                        this.cameraComponent.ZoomFactor=this.initialScale/(this.initialDistance/this.currentDistance);
                        zoomChanged=true;
                    }
                }
                // Manual changes are clamped to minZoom..maxZoom, and the recorded manual zoom is
                // raised to at least minPlayZoom.
                if (zoomChanged)
                {
                    this.cameraComponent.ZoomFactor=boundZoom(this.cameraComponent.ZoomFactor);
                    this.lastManualZoomFactor=Mathf.Max(this.cameraComponent.ZoomFactor,this.minPlayZoom);
                }
            }
            
            // Zooms in by autoZoomSpeed as a fraction per second under three conditions: the
            // target fits even with the widened margins, there are fewer than two touches, and
            // either the zoom is below minPlayZoom or, with no Moonster drag, below maxAutoZoom.
            if (Input.touchCount < 2 && this.isCoachTargetInView(true) && (this.cameraComponent.ZoomFactor < this.minPlayZoom || !this.moonsterDragToMove.isDragging && !(this.cameraComponent.ZoomFactor >= this.maxAutoZoom)))
            {
                this.cameraComponent.ZoomFactor=this.cameraComponent.ZoomFactor*(1+this.autoZoomSpeed*Time.deltaTime);
            }
            float lerpDegree = 0;
            // Below minPlayZoom the camera slides from the Moonster toward the Playground object.
            // With minPlayZoom 1 and minZoom 0.5, a zoom of 0.75 gives lerpDegree 0.5, halfway
            // between them. At or above minPlayZoom lerpDegree is 0, and the camera sits on the
            // Moonster.
            if (!(this.cameraComponent.ZoomFactor >= this.minPlayZoom))
            {
                center = (Vector2)GameObject.Find("Playground").transform.position;
                lerpDegree = Mathf.InverseLerp(this.minPlayZoom,this.minZoom,this.cameraComponent.ZoomFactor);
            }
            this.cameraComponent.transform.position = Vector2.Lerp((Vector2)this.currentMoonster.transform.position,center,lerpDegree);
            // The Vector2 result has a z of 0, so z is restored to -10 afterwards.
            int z = -10;
            Vector3 pos=this.cameraComponent.transform.position;
            pos.z = z;
            this.cameraComponent.transform.position = pos;
            // The shake offset is added after the position is recomputed, so it applies on top of
            // it for this frame.
            if (this.cameraShake.isShaking)
            {
                this.cameraComponent.transform.position = this.cameraComponent.transform.position + (Vector3)this.cameraShake.getShakeOffset();
            }
        }
    }
    
    public virtual void zoomTween(float zoom)
    {
        // Tweens ZoomFactor over one second. The tweener is kept so Update can kill it when the
        // target leaves view.
        this.zoomAnimation = HOTween.To(this.cameraComponent, 1, new TweenParms().Prop("ZoomFactor", zoom));
    }
    
    public virtual void Main()
    {
    }
}
