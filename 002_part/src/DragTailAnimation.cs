/*
 * Plays a looping drag hint attached to a Moonster. After a start delay, it turns the parent
 * transform, resizes the tail sprite, slides the finger and tail circles, and flashes three arrows
 * in sequence. Start caches the scene objects and their starting values before anything animates.
 * Update removes the hint as soon as the Moonster is dragged while no modal popup is open.
 * playAnimation and animateArrows only run after isAnimating is set, and reset restores the cached
 * values before replaying.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

[System.Serializable]
public class DragTailAnimation : MonoBehaviour
{
    /// <summary>
    /// Target width and height for the tail's visibleSize. The z component keeps the tail's current
    /// value.
    /// </summary>
    public Vector2 tailSize;
    public float tailAnimationDuration;
    public EaseType tailEasing;
    
    /// <summary>
    /// Target z Euler angle for the parent Moonster transform.
    /// </summary>
    public float rotation;
    public float rotationAnimationDuration;
    public EaseType rotationEasing;

    /// <summary>
    /// Target local x for both the finger and the tail circles.
    /// </summary>
    public float fingerPositionX;
    public EaseType fingerEasing;

    public float startDelay;
    public float endDelay;

    /// <summary>
    /// Set true in Start once startDelay has passed. It gates both playAnimation and the repeating
    /// arrow sequence.
    /// </summary>
    public bool isAnimating;
    /// <summary>
    /// Peak alpha each arrow fades up to before dropping back to its resting colour.
    /// </summary>
    public float arrowTargetAlpha;

    /// <summary>
    /// Set by hide only while animating. It stops hide from running twice on later Update calls and
    /// stops a pending Start from launching the animation.
    /// </summary>
    bool isHiding = false;

    Config config;
    Transform moonsterTransform;
    Moonster moonster;
    tk2dBaseSprite tail;
    tk2dBaseSprite finger;
    Transform tailCircles;
    tk2dBaseSprite arrow1;
    tk2dBaseSprite arrow2;
    tk2dBaseSprite arrow3;

    /// <summary>
    /// Captured in Start before any tween runs, so reset can put the parent, tail and finger back
    /// to their starting state.
    /// </summary>
    Vector3 originalTargetRotation;
    Vector3 originalTargetSize;
    Vector3 originalTargetFingerPosition;

    Tweener moonsterAnimation;
    Tweener tailAnimation;
    Tweener tailCirclesAnimation;
    Tweener fingerAnimation;
    
    /// <summary>
    /// Snaps the hint onto its parent by zeroing its local position and its local z rotation.
    /// </summary>
    public virtual void onInstantiate ()
    {
        transform.localPosition = Vector3.zero;
        Vector3 localEulerAngles = transform.localEulerAngles;
        localEulerAngles.z = 0f;
        transform.localEulerAngles = localEulerAngles;
    }
    
    /// <summary>
    /// Needs this hierarchy: a parent with Moonster and MoonsterAppearance components and a "Tail"
    /// child holding "TailCircles", and on this object the children "Arrows" (with Arrow1 to
    /// Arrow3) and "Finger".
    /// </summary>
    public virtual IEnumerator Start ()
    {
        config = (Config)FindObjectOfType(typeof(Config));
        moonsterTransform = gameObject.transform.parent.transform;
        moonster = (Moonster)moonsterTransform.GetComponent(typeof(Moonster));
        Transform dragAnimationObject = transform;
        Transform arrowObject = dragAnimationObject.transform.Find("Arrows");
        Transform tailObject = moonsterTransform.FindChild("Tail");
        Transform fingerObject = dragAnimationObject.transform.FindChild("Finger");
        tail = (tk2dBaseSprite)tailObject.GetComponent(typeof(tk2dBaseSprite));
        finger = (tk2dBaseSprite)fingerObject.GetComponent(typeof(tk2dBaseSprite));
        tailCircles = tailObject.transform.FindChild("TailCircles");
        arrow1 = (tk2dBaseSprite)arrowObject.transform.Find("Arrow1").GetComponent(typeof(tk2dBaseSprite));
        arrow2 = (tk2dBaseSprite)arrowObject.transform.Find("Arrow2").GetComponent(typeof(tk2dBaseSprite));
        arrow3 = (tk2dBaseSprite)arrowObject.transform.Find("Arrow3").GetComponent(typeof(tk2dBaseSprite));

        originalTargetRotation = moonsterTransform.localEulerAngles;
        originalTargetSize = tail.visibleSize;
        originalTargetFingerPosition = finger.transform.localPosition;

        colorArrows();
        yield return new WaitForSeconds(startDelay);
        if (!isHiding) {
            isAnimating = true;
            playAnimation();
        }
    }

    public virtual void Update ()
    {
        // Fires every frame while dragging. The isHiding guard inside hide keeps the teardown to a
        // single pass.
        if (moonster.dragToMove.isDragging && !config.modalPopupActive) {
            hide();
        }
    }

    /// <summary>
    /// Tints the arrows with the body colour at alpha 0, so they stay invisible until animateArrows
    /// fades them in. That invisible colour is later read back as the arrows' resting colour.
    /// </summary>
    public virtual void colorArrows ()
    {
        MoonsterAppearance moonsterAppearance = (MoonsterAppearance)transform.parent.transform.GetComponent(typeof(MoonsterAppearance));
        arrow1.color = moonsterAppearance.primaryBodyColor;
        Color arrow1TempColor = arrow1.color;
        arrow1TempColor.a = 0f;
        arrow1.color = arrow1TempColor;
        arrow2.color = moonsterAppearance.primaryBodyColor;
        Color arrow2TempColor = arrow2.color;
        arrow2TempColor.a = 0f;
        arrow2.color = arrow2TempColor;
        arrow3.color = moonsterAppearance.primaryBodyColor;
        Color arrow3TempColor = arrow3.color;
        arrow3TempColor.a = 0f;
        arrow3.color = arrow3TempColor;
    }

    public virtual void playAnimation ()
    {
        if (isAnimating) {
            // Starts from the current values so only z, tail x/y and finger x change and the other
            // axes stay put.
            Vector3 rotationTarget = moonsterTransform.localEulerAngles;
            Vector3 visibleSize = tail.visibleSize;
            Vector3 positionTarget = finger.transform.localPosition;
            rotationTarget.z = rotation;
            visibleSize.x = tailSize.x;
            visibleSize.y = tailSize.y;
            positionTarget.x = fingerPositionX;

            moonsterAnimation = HOTween.To(moonsterTransform, rotationAnimationDuration, new TweenParms().Prop("localEulerAngles", rotationTarget));
            tailAnimation = HOTween.To(tail, tailAnimationDuration, new TweenParms().Prop("visibleSize", visibleSize));
            // The tail circles tween to the finger's position vector, taking the finger's y and z
            // along with the shared x target.
            tailCirclesAnimation = HOTween.To(tailCircles.transform, tailAnimationDuration, new TweenParms().Prop("localPosition", positionTarget));
            fingerAnimation = HOTween.To(finger.transform, tailAnimationDuration, new TweenParms().Prop("localPosition", positionTarget));

            animateArrows();
        }
    }

    public virtual void hide ()
    {
        if (!isHiding) {
            if (isAnimating) {
                isHiding = true;
                // The four motion tweens exist only after playAnimation has run.
                if (moonsterAnimation != null) {
                    moonsterAnimation.Kill();
                    tailAnimation.Kill();
                    tailCirclesAnimation.Kill();
                    fingerAnimation.Kill();
                }
            }
            // Runs whether or not the animation started.
            Destroy(gameObject);
        }

    }

    /// <summary>
    /// Waits endDelay, then jumps the parent, tail and finger back to their cached values and
    /// starts the motion tweens again from there.
    /// </summary>
    public virtual IEnumerator reset () {
        yield return new WaitForSeconds(endDelay);
        moonsterTransform.localEulerAngles = originalTargetRotation;
        tail.visibleSize = originalTargetSize;
        finger.transform.localPosition = originalTargetFingerPosition;
        playAnimation();
    }

    /// <summary>
    /// Timeline with the 0.5 s step: arrow1 fades in over 0 to 0.5 s, arrow2 over 0.5 to 1.0 s and
    /// arrow3 over 1.0 to 1.5 s. All three then return to the resting colour over 1.5 to 1.6 s.
    /// </summary>
    public virtual void animateArrows () {
        if (isAnimating) {
            float arrowOutDuration = 0.5f;
            Color baseColor = arrow1.color;
            Color arrowColor = baseColor;
            arrowColor.a = arrowTargetAlpha;

            HOTween.To(arrow1, arrowOutDuration, new TweenParms().Prop("color", arrowColor));
            HOTween.To(arrow2, arrowOutDuration, new TweenParms().Prop("color", arrowColor).Delay(arrowOutDuration));
            HOTween.To(arrow3, arrowOutDuration, new TweenParms().Prop("color", arrowColor).Delay(arrowOutDuration*2));
            HOTween.To(arrow1, 0.1f, new TweenParms().Prop("color", baseColor).Delay((arrowOutDuration)*3));
            HOTween.To(arrow2, 0.1f, new TweenParms().Prop("color", baseColor).Delay((arrowOutDuration)*3));
            // Completing arrow3's return restarts the whole sequence, so it loops while
            // isAnimating stays true.
            HOTween.To(arrow3, 0.1f, new TweenParms().Prop("color", baseColor).Delay((arrowOutDuration)*3).OnComplete(delegate{animateArrows();}));
        }
    }
    
    public virtual void Main () {}
}
