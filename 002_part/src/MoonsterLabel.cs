/*
 * Shows a moonster's gem quantity as a text label that follows the moonster on screen, and spawns
 * floating text copies of itself for gem changes and announcements. Start finds the sibling
 * components and the parent's Moonster, then subscribes handlers to EventManager events; those
 * handlers toggle visibility, tint the background or delete the label once the current player is
 * known. Update decides each frame whether the label shows, from the moonster's speed, drag and
 * win state and the overview mode. The animation methods clone this GameObject, remove the clone's
 * MoonsterLabel, tween the clone's TrackingHud and text colour, and then destroy the clone.
 */
using SimpleJSON;
using Holoville.HOTween;
[System.Serializable]
public class MoonsterLabel : UnityEngine.MonoBehaviour
{
    public float animationDuration;
    public int animationOffset;
    public Holoville.HOTween.EaseType    animationMovementEase;
    public Holoville.HOTween.EaseType   animationAlphaEase;
    public tk2dFontData normalFont;
    private Moonster _moonster;
    private tk2dTextMesh label;
    private tk2dSprite background;
    private TrackingHud trackingHud;
    private KeepInViewport keepInViewport;
    /// <summary>
    /// Written only for non-current moonsters, through setKeepInViewportEnabled from the showHud
    /// and hideHud events.
    /// </summary>
    private bool shouldKeepInViewport;
    private DragToMove moonsterDragToMove;
    private tk2dCamera cameraComponent;
    private Config config;
    /// <summary>
    /// True from the start of showCollectionAnimation until its movement tween completes; while
    /// true, Update neither shows nor hides the current player's label.
    /// </summary>
    private bool duringAnimation;
    private Annotation annotation;
    public MoonsterLabel()
    {}
    public virtual void Start()
    {
config = (Config)UnityEngine.Object.FindObjectOfType(typeof(Config));
label = ((tk2dTextMesh)transform.GetComponent(typeof(tk2dTextMesh)));
trackingHud = ((TrackingHud)transform.GetComponent(typeof(TrackingHud)));
keepInViewport = ((KeepInViewport)transform.GetComponent(typeof(KeepInViewport)));
// The Moonster is searched under this object's parent, so the label must share a parent with its
// moonster.
_moonster = ((Moonster)transform.parent.GetComponentInChildren(typeof(Moonster)));
moonsterDragToMove = ((DragToMove)_moonster.GetComponent(typeof(DragToMove)));
trackingHud.setTrackedObject(_moonster.gameObject);
cameraComponent = ((tk2dCamera)UnityEngine.Camera.mainCamera.GetComponent(typeof(tk2dCamera)));
// The label's own font replaces whatever normalFont held in the inspector.
normalFont = label.font;

if (!config.tutorial)
{
// The same handler is subscribed twice; the trailing array holds true for showHud and false for
// hideHud, matching its bool parameter.
EventManager.subscribe("showHud", new EventCallback(new System.Action<bool>(setKeepInViewportEnabled)), this, new UnityScript.Lang.Array(new object[] {
true
}));
EventManager.subscribe("hideHud", new EventCallback(new System.Action<bool>(setKeepInViewportEnabled)), this, new UnityScript.Lang.Array(new object[] {
false
}));
}

EventManager.subscribe("showScores", new EventCallback(new System.Action(show)), this);
EventManager.subscribe("hideScores", new EventCallback(new System.Action(hide)), this);

// Suffixing the parent's name makes each label hear only its own moonster's score updates, e.g. a
// parent named "Player1" listens to "moonsterScoreUpdatePlayer1".
EventManager.subscribe("moonsterScoreUpdate" + gameObject.transform.parent.name, new EventCallback(new System.Action(updateLabel)), this);
EventManager.subscribe("currentPlayerSet", new EventCallback(new System.Action(onCurrentPlayerSet)), this);
EventManager.subscribe("showOverlay", new EventCallback(new System.Action(onShowOverlay)), this);
EventManager.subscribe("powerupSelectedDone", new EventCallback(new System.Action(onHideOverlay)), this);
EventManager.subscribe("apperanceLoaded", new EventCallback(new System.Action(onAppearanceLoaded)), this);
if (config.tutorial)
{
// In the tutorial the gem animation is wired at start; outside it, onCurrentPlayerSet wires it
// only on the current player's label.
EventManager.subscribe("onGemCollection", new EventCallback(new System.Action<int, bool, bool>(showCollectionAnimation)), this);
if (_moonster.isCurrentPlayer)
{
// The annotation is fetched only for the current player in the tutorial, and showAnnotation uses
// it without a null check.
annotation = AnnotationManager.getAnnotation(gameObject, gameObject.transform.parent, AnnotationTypes.Score);
EventManager.subscribe("showCoachSign", new EventCallback(new System.Action<CoachSignTypes>(showAnnotation)), this);
}

}

updateLabel();
    }
    /// <summary>
    /// Each moonster has a "MoonsterScore" and a "CurrentMoonsterScore" object; the one that does
    /// not match the moonster's role destroys itself. The current player's survivor subscribes to
    /// gem, powerup and finish-line events, and the other one tints its background with the body
    /// colour unless the appearance is predefined.
    /// </summary>
    public virtual void onCurrentPlayerSet()
    {
if (_moonster.isCurrentPlayer)
{
if (gameObject.name == "MoonsterScore"){
UnityEngine.Object.Destroy(gameObject);

}else{
EventManager.subscribe("onGemCollection", new EventCallback(new System.Action<int, bool, bool>(showCollectionAnimation)), this);
EventManager.subscribe("collectiblePowerupActivated", new EventCallback(new System.Action<PowerupTypes>(showPowerupCollectionAnimation)), this);
EventManager.subscribe("finishLineOpened", new EventCallback(new System.Action(showFinishLineAnnouncment)), this);
}

}
else
{
if (gameObject.name == "CurrentMoonsterScore"){
UnityEngine.Object.Destroy(gameObject);

}else{
background = ((tk2dSprite)transform.Find("ScoreBackground").GetComponent(typeof(tk2dSprite)));
if (!_moonster.appearance.predefined)
{
background.color = _moonster.appearance.primaryBodyColor;
}

}

}
    }
    public virtual void onAppearanceLoaded()
    {
// background is assigned only in the non-current branch of onCurrentPlayerSet.
if ((gameObject.name == "MoonsterScore") && _moonster.appearance)
{
background.color = _moonster.appearance.primaryBodyColor;
}
    }
    /// <summary>
    /// The root renderer's enabled flag serves as the shown state, so repeated calls from Update do
    /// nothing until the label has been hidden. The text is refreshed before the label reappears.
    /// </summary>
    public virtual void show()
    {
if (!gameObject.renderer.enabled)
{
UnityEngine.Component[] renderers;
updateLabel();
renderers = GetComponentsInChildren(typeof(UnityEngine.Renderer));
foreach (UnityEngine.Component rendererComponent in renderers)
{
 rendererComponent.gameObject.renderer.enabled = true;
}
gameObject.renderer.enabled = true;
}
    }
    public virtual void hide()
    {
if (gameObject.renderer.enabled)
{
UnityEngine.Component[] renderers;
renderers = GetComponentsInChildren(typeof(UnityEngine.Renderer));
foreach (UnityEngine.Component rendererComponent in renderers)
{
 rendererComponent.gameObject.renderer.enabled = false;
}
gameObject.renderer.enabled = false;
}
    }
    public virtual void setKeepInViewportEnabled(bool value)
    {
if (!_moonster.isCurrentPlayer && keepInViewport)
{
shouldKeepInViewport = value;
}
    }
    public virtual void Update()
    {
if (config.showZoom)
{
// With showZoom set, the camera zoom factor replaces the gem count every frame.
label.text = cameraComponent.ZoomFactor.ToString();
label.Commit();
}

if (_moonster.isCurrentPlayer)
{
// The current player's label hides while the moonster is fast, being dragged or has won. It shows
// again once the moonster is slow, unless a gem animation is running or the overview is active.
if (!(_moonster.isSlow) || moonsterDragToMove.isDragging || _moonster.isWinner)
{
hide();
}
else if ((_moonster.isSlow && !duringAnimation && !config.overviewActive))
{
show();
}

}
else if (config.tutorial && config.overviewActive)
{
// Other moonsters' labels hide only during the tutorial overview; otherwise they stay shown.
hide();
}
else
{
show();
if (keepInViewport)
{
// Keep-in-viewport runs only when showHud enabled it and the moonster is off screen.
keepInViewport.isEnabled = (shouldKeepInViewport && !_moonster.isInViewPort());
}

}
    }
    public virtual void updateLabel()
    {
if (label)
{
label.text = _moonster.getQuantity().ToString();
label.Commit();
}
    }
    /// <summary>
    /// Clones the label, writes "+score" or "-score" (score 5 with subtract true gives "-5"), and
    /// over animationDuration raises the clone by animationOffset while fading its colour to
    /// transparent.
    /// </summary>
    public virtual void showCollectionAnimation(int score, bool subtract, bool theft)
    {
UnityEngine.GameObject go;
tk2dTextMesh textMesh;
TrackingHud hud;
UnityEngine.Vector2 newPos;
UnityEngine.Color alpha;
float rotation;
UnityEngine.Vector3 angles;
duringAnimation = true;
go = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(gameObject);
// Removing the clone's MoonsterLabel keeps it from subscribing to events or running Update, so
// only the tweens drive it.
UnityEngine.Object.Destroy(go.GetComponent(typeof(MoonsterLabel)));
textMesh = null;
hud = ((TrackingHud)(go.GetComponent(typeof(TrackingHud))));
newPos = new UnityEngine.Vector2();
alpha = new UnityEngine.Color(1f, 1f, 1f, 0f);
go.transform.parent = transform.parent;
go.transform.localPosition = transform.localPosition;
textMesh = ((tk2dTextMesh)(go.GetComponent(typeof(tk2dTextMesh))));
if (subtract)
{
textMesh.text = "-" + score;
}
else
{
textMesh.text = "+" + score;
}
textMesh.Commit();
newPos = hud.worldOffset;
rotation = gameObject.transform.localEulerAngles.z;
angles = hud.gameObject.transform.localEulerAngles;
// The clone takes the original label's z rotation.
angles.z = rotation;
hud.gameObject.transform.localEulerAngles = angles;
// For example, a worldOffset.y of 40 with animationOffset 50 gives a target y of 90.
newPos.y += animationOffset;
textMesh.gameObject.renderer.enabled = true;
// Finishing the movement tween destroys the clone and clears duringAnimation; the fade runs
// alongside it for the same duration.
Holoville.HOTween.HOTween.To(hud, animationDuration, new Holoville.HOTween.TweenParms().Prop("worldOffset", newPos).Ease(animationMovementEase).OnComplete(new Holoville.HOTween.Core.TweenDelegate.TweenCallback(() =>
{
UnityEngine.Object.Destroy(go);
duringAnimation = false;
})));
Holoville.HOTween.HOTween.To(textMesh, animationDuration, new Holoville.HOTween.TweenParms().Prop("color", alpha).Ease(animationAlphaEase));
    }
    public virtual void showPowerupCollectionAnimation(PowerupTypes powerup)
    {
string title;
// The title is looked up for every powerup, but Thief shows the fixed force-field message instead.
title = ContentManager.getContentItemTitle("powerup_" + powerup.ToString());
if (powerup == PowerupTypes.Thief)
{
showPowerSwitchAnnouncment();
}
else
{
createAnnouncmentTextAnimation(title, false);
}

    }
    public virtual void showFinishLineAnnouncment()
    {
createAnnouncmentTextAnimation("FINISH LINE OPEN!", true);
    }
    public virtual void showPowerSwitchAnnouncment()
    {
createAnnouncmentTextAnimation("FORCE FIELD DOWN!", true);
    }
    /// <summary>
    /// Runs in two stages: the clone starts at scale 0.3 with worldOffset.y 160 and grows to 0.7
    /// when multi-line or 0.8 otherwise, then rises by animationOffset and fades, and it is
    /// destroyed when the rise ends.
    /// </summary>
    public virtual void createAnnouncmentTextAnimation(string text, bool isMultiLine)
    {
UnityEngine.GameObject go;
tk2dTextMesh textMesh;
TrackingHud hud;
UnityEngine.Vector2 newPos;
UnityEngine.Color alpha;
UnityEngine.Vector3 targetSize;
float rotation;
UnityEngine.Vector3 angles;
go = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(gameObject);
targetSize = new UnityEngine.Vector3();
// The clone stays invisible until its text, offset and rotation are set.
go.renderer.enabled = false;
UnityEngine.Object.Destroy(go.GetComponent(typeof(MoonsterLabel)));
textMesh = null;
hud = (TrackingHud)(go.GetComponent(typeof(TrackingHud)));
newPos = new UnityEngine.Vector2();
alpha = new UnityEngine.Color(1f, 1f, 1f, 0f);
hud.worldOffset.y = 160;
hud.initialSize = new UnityEngine.Vector3(0.3f, 0.3f, 1f);
go.transform.parent = transform.parent;
go.transform.localPosition = transform.localPosition;
textMesh = ((tk2dTextMesh)(go.GetComponent(typeof(tk2dTextMesh))));
textMesh.text = text;
if (isMultiLine)
{
targetSize = new UnityEngine.Vector3(0.7f, 0.7f, 1f);
}
else
{
targetSize = new UnityEngine.Vector3(0.8f, 0.8f, 1f);
}

textMesh.Commit();
// newPos is taken after y was set to 160, so the rise runs from 160 to 160 plus animationOffset.
newPos = hud.worldOffset;
rotation = gameObject.transform.localEulerAngles.z;
angles = hud.gameObject.transform.localEulerAngles;
angles.z = rotation;
hud.gameObject.transform.localEulerAngles = angles;
newPos.y += animationOffset;
go.renderer.enabled = true;
Holoville.HOTween.HOTween.To(hud, animationDuration, new Holoville.HOTween.TweenParms().Prop("initialSize", targetSize).Ease(animationMovementEase).OnComplete(new Holoville.HOTween.Core.TweenDelegate.TweenCallback(() =>
{
Holoville.HOTween.HOTween.To(hud, animationDuration, new Holoville.HOTween.TweenParms().Prop("worldOffset", newPos).Ease(animationMovementEase).OnComplete(new Holoville.HOTween.Core.TweenDelegate.TweenCallback(() => UnityEngine.Object.Destroy(go))));
Holoville.HOTween.HOTween.To(textMesh, animationDuration, new Holoville.HOTween.TweenParms().Prop("color", alpha).Ease(animationAlphaEase));
})));
    }
    public virtual void showAnnotation(CoachSignTypes signType)
    {
// Only the Score coach sign is handled, and it shows only while no annotation is up.
if (signType == CoachSignTypes.Score && !annotation.isShowing)
{
annotation.show("YOUR GEMS", false, _moonster.appearance.primaryBodyColor, false);
}

    }
    public virtual void hideAnnotation()
    {
if (annotation.isShowing)
{
annotation.hide();
}
    }
    /// <summary>
    /// While an overlay is open outside the tutorial, the current player's label moves lower and
    /// shrinks from 0.6 to 0.4; onHideOverlay restores the offset and size on powerupSelectedDone.
    /// </summary>
    public virtual void onShowOverlay()
    {
if (!config.tutorial && _moonster.isCurrentPlayer)
{
trackingHud.screenOffset = new UnityEngine.Vector3(-10f, 20f, -2.1f);
trackingHud.initialSize = new UnityEngine.Vector3(0.4f, 0.4f, 1f);
}

    }
    public virtual void onHideOverlay()
    {
if (!config.tutorial && _moonster.isCurrentPlayer)
{
trackingHud.screenOffset = new UnityEngine.Vector3(-12f, 65f, -2.1f);
trackingHud.initialSize = new UnityEngine.Vector3(0.6f, 0.6f, 1f);
}

    }
}
