/*
 * Builds a grid overlay on top of a map frame. Awake destroys the overlay when no MapFrame exists.
 * Otherwise it sets the frame's height to the screen height minus 345, hides the frame and its two
 * white parts, and subscribes show and hide. Start clones the GridLine templates under Verticals
 * and Horizontals at fixed gaps. show reveals the frame and fades the sprite to alpha 0.666 over
 * one second, and hide destroys the overlay together with the frame objects.
 */
using System;
using Holoville.HOTween;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class OverlayGrid : MonoBehaviour
{
    public float horizontalGap;

    public float verticalGap;

    public int horizontalCount;

    public int verticalCount;

    private GameObject verticals;

    private GameObject horizontals;

    private Transform originalVertical;

    private Transform originalHorizontal;

    private tk2dBaseSprite sprite;

    private GameObject mapFrame;

    public OverlayGrid()
    {
    }

    public virtual void Awake()
    {
        sprite = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
        mapFrame = GameObject.Find("MapFrame");
        if (!mapFrame)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
            GameObject.Find("MapFrameWhite1").renderer.enabled = false;
            GameObject.Find("MapFrameWhite2").renderer.enabled = false;
            // Example: a ScreenExtents height of 1024 gives a frame height of 679. Only the y of
            // visibleSize changes; x and z keep their values.
            float frameHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).ScreenExtents.height - 345;
            Vector3 visibleSize = ((tk2dBaseSprite)mapFrame.GetComponent(typeof(tk2dBaseSprite))).visibleSize;
            // visibleSize is a Vector3 copy, so it must be written back to the sprite on the next
            // line for the new height to take effect.
            visibleSize.y = frameHeight;
            ((tk2dBaseSprite)mapFrame.GetComponent(typeof(tk2dBaseSprite))).visibleSize = visibleSize;
            mapFrame.renderer.enabled = false;
            EventManager.subscribe("showOverlay", new CallableAction(show), this);
            EventManager.subscribe("powerupSelectedDone", new CallableAction(hide), this);
        }
    }

    public virtual void Start()
    {
        // Reused for each copy.
        GameObject gridLine = null;
        verticals = GameObject.Find("Verticals");
        horizontals = GameObject.Find("Horizontals");
        originalVertical = verticals.transform.Find("GridLine");
        originalHorizontal = horizontals.transform.Find("GridLine");
        // Both starting values are read from the vertical template's local position.
        float nextX = originalVertical.localPosition.x;
        float nextY = originalVertical.localPosition.y;
        for (int i = 0; i < verticalCount; i++)
        {
            gridLine = (GameObject)UnityEngine.Object.Instantiate(originalVertical.gameObject);
            gridLine.transform.parent = verticals.transform;
            // The gap is added before placing each copy, so the first copy sits one gap past the
            // template. With a template x of 10 and a gap of 20, copies land at 30, 50, 70 and so
            // on.
            float x = (nextX += horizontalGap);
            Vector3 localPosition = gridLine.transform.localPosition;
            localPosition.x = x;
            gridLine.transform.localPosition = localPosition;
            localPosition = gridLine.transform.localPosition;
            localPosition.y = 0;
            gridLine.transform.localPosition = localPosition;
            localPosition = gridLine.transform.localPosition;
            localPosition.z = -1;
            gridLine.transform.localPosition = localPosition;
            nextX = gridLine.transform.localPosition.x;
            gridLine.name = "GridLine" + i;
        }
        for (int j = 0; j < horizontalCount; j++)
        {
            gridLine = (GameObject)UnityEngine.Object.Instantiate(originalHorizontal.gameObject);
            gridLine.transform.parent = horizontals.transform;
            // Horizontal copies step downward. With a start y of 0 and a gap of 15, they land at
            // -15, -30, -45.
            float y = (nextY -= verticalGap);
            Vector3 localPosition = gridLine.transform.localPosition;
            localPosition.y = y;
            gridLine.transform.localPosition = localPosition;
            localPosition = gridLine.transform.localPosition;
            localPosition.x = 0;
            gridLine.transform.localPosition = localPosition;
            localPosition = gridLine.transform.localPosition;
            localPosition.z = -1;
            gridLine.transform.localPosition = localPosition;
            nextY = gridLine.transform.localPosition.y;
            // Names restart at GridLine0 under each parent, so vertical and horizontal copies
            // share names and are told apart only by their parent.
            gridLine.name = "GridLine" + j;
        }
    }

    public virtual void Update()
    {
    }

    public virtual void show()
    {
        Color color = sprite.color;
        mapFrame.renderer.enabled = true;
        GameObject.Find("MapFrameWhite1").renderer.enabled = true;
        GameObject.Find("MapFrameWhite2").renderer.enabled = true;
        // Only alpha changes; the tween runs from the sprite's current color to that same color
        // with alpha 0.666.
        color.a = 0.666f;
        HOTween.To(sprite, 1f, new TweenParms().Prop("color", color));
    }

    public virtual void hide()
    {
        // hide destroys rather than hides, so neither the overlay nor the frame objects survive
        // it.
        UnityEngine.Object.Destroy(mapFrame);
        UnityEngine.Object.Destroy(gameObject);
        UnityEngine.Object.Destroy(GameObject.Find("MapFrameWhite1"));
        UnityEngine.Object.Destroy(GameObject.Find("MapFrameWhite2"));
    }

    public virtual void Main()
    {
    }
}
