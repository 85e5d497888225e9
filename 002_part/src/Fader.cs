/*
 * Drives a sliced-sprite overlay that starts fully opaque and fades by tweening its colour with
 * HOTween. By default it stretches to fill the screen in Start.
 */
using UnityEngine;
using Holoville.HOTween;

[System.Serializable]
public class Fader : MonoBehaviour
{
    public bool predefinedSize = false;

    private tk2dSlicedSprite sprite;
    private tk2dCamera mainCamera;
    
    public virtual void Awake ()
    {
        // Activates the object if needed so the overlay is visible from the start.
        if(!this.gameObject.activeSelf) {
            this.gameObject.SetActive(true);
        }
        sprite = (tk2dSlicedSprite)GetComponent(typeof(tk2dSlicedSprite));
        Color spriteColor = sprite.color;
        spriteColor.a = 1f;
        sprite.color = spriteColor;
    }
    
    public virtual void Start ()
    {
        if (!predefinedSize) {
            // Skipped when predefinedSize is set, which keeps the size set in the editor.
            sprite.stretchToFullScreen();
        }
    }

    public virtual void Update ()
    {

    }

    public virtual void fadeIn (float time)
    {
        // Also sets the colour channels to white, not just the alpha.
        Color targetColor = new Color(1f, 1f, 1f, 1f);
        HOTween.To(sprite, time, new TweenParms().Prop("color", targetColor));
    }

    public virtual void fadeOut (float time)
    {
        Color targetColor = new Color(1f, 1f, 1f, 0f);
        HOTween.To(sprite, time, new TweenParms().Prop("color", targetColor));
    }
    
    public virtual void Main () {}
}
