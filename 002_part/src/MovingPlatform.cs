/*
 * Moves movingElement back and forth between its starting local position and the ghost's local
 * position without end, chaining two HOTween tweens whose completion callbacks start each other.
 * Each leg has its own duration, delay and easing. The ghost marks the target in the editor:
 * outside play mode OnRenderObject tints its sprites green, while in play mode Start hides it and
 * begins the loop.
 */
using SimpleJSON;
using Holoville.HOTween;
[UnityEngine.ExecuteInEditMode]
[System.Serializable]
public class MovingPlatform : UnityEngine.MonoBehaviour
{
    public float startMovmentTime;
    public Holoville.HOTween.EaseType    startMovmentEasing;
    public float startMovmentDelay;
    public float returnMovmentTime;
    public Holoville.HOTween.EaseType    returnMovmentEasing;
    public float returnMovmentDelay;
    public UnityEngine.GameObject movingElement;
    public UnityEngine.GameObject ghost;
    private bool initialMovmentDone;
    /// <summary>
    /// Captured once in Start; returnMovment always heads back here.
    /// </summary>
    private UnityEngine.Vector3 originalPosition;
    private Holoville.HOTween.Tweener activeTween;
    private UnityEngine.Vector3 previousPosition;
    private float distanceTraveled;
    private bool isColored;
    public MovingPlatform()
    {}
    public virtual void Start()
    {
if (UnityEngine.Application.isPlaying)
{
ghost.SetActive(false);
originalPosition = movingElement.transform.localPosition;
previousPosition = movingElement.transform.localPosition;
startMovment();
}
    }
    public virtual void OnRenderObject()
    {
if (!UnityEngine.Application.isPlaying && !isColored)
{
colorGhost();
}
    }
    public virtual void startMovment()
    {
// The target is read from the ghost on every cycle, so moving the ghost changes the next outbound
// leg.
UnityEngine.Vector3 targetPos = ghost.transform.localPosition;
activeTween = Holoville.HOTween.HOTween.To(movingElement.transform, startMovmentTime, new Holoville.HOTween.TweenParms().Prop("localPosition", targetPos).Delay(startMovmentDelay).Ease(startMovmentEasing).OnComplete(new Holoville.HOTween.Core.TweenDelegate.TweenCallback(returnMovment)));
    }
    public virtual void returnMovment()
    {
activeTween = Holoville.HOTween.HOTween.To(movingElement.transform, returnMovmentTime, new Holoville.HOTween.TweenParms().Prop("localPosition", originalPosition).Delay(returnMovmentDelay).Ease(returnMovmentEasing).OnComplete(new Holoville.HOTween.Core.TweenDelegate.TweenCallback(startMovment)));
    }
    public virtual void colorGhost()
    {
UnityEngine.Component[] sprites;
// The flag is set first so that later renders skip the tinting.
isColored = true;
sprites = ghost.transform.GetComponentsInChildren(typeof(tk2dSprite));
foreach (UnityEngine.Component sprite in sprites)
{
 ((tk2dBaseSprite)(sprite.GetComponent(typeof(tk2dBaseSprite)))).color = UnityEngine.Color.green;
}
    }
}
