/*
 * Works out a world-space rectangle inset from the screen edges by pixel margins, tests whether
 * this object's position lies inside it, and when enabled pushes the object back onto its border.
 * getBottomLeft and getTopRight convert the screen corners to world points through the main camera
 * on every call, so the rectangle follows camera moves and zoom. afterTrackingUpdate is the
 * clamping step. isInViewPort is the test ZoomAndPan uses to decide whether its tutorial target is
 * visible.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class KeepInViewport : MonoBehaviour
{
    public bool isEnabled = false;
    
    /// <summary>
    /// Pixel margins: entry 0 insets the bottom-left corner and entry 1 the top-right. Any length
    /// other than two falls back to 30 pixels on both axes for both corners.
    /// </summary>
    public Vector2[] margins = default(Vector2[]);
    
    public virtual void Start()
    {
    }
    
    public virtual Vector2 getBottomLeft()
    {
        Vector2 bottomLeftMargin=default(Vector2);
        if (margins != null && Extensions.get_length(margins) == 2)
        {
            bottomLeftMargin=this.margins[0];
        }
        else
        {
            bottomLeftMargin=new Vector2(30,30);
        }
        return (Vector2)Camera.main.ScreenToWorldPoint(bottomLeftMargin);
    }
    
    public virtual Vector2 getTopRight()
    {
        Vector2 topRightMargin=default(Vector2);
        if (margins != null && Extensions.get_length(margins) == 2)
        {
            topRightMargin=this.margins[1];
        }
        else
        {
            topRightMargin=new Vector2(30,30);
        }
        return (Vector2)Camera.main.ScreenToWorldPoint(new Vector2(Screen.width,Screen.height)-topRightMargin);
    }
    
    public virtual bool isInViewPort()
    {
        return this.isInViewPort(false);
    }
    
    public virtual bool isInViewPort(bool increasedMargins)
    {
        Vector3 bottomLeft = getBottomLeft();
        Vector3 topRight = getTopRight();
        if (increasedMargins)
        {
            // The extra 100 is added after the screen-to-world conversion, so it narrows the
            // rectangle by 100 world units on each side, not by 100 pixels.
            bottomLeft = bottomLeft + (Vector3)new Vector2(100,100);
            topRight = topRight - (Vector3)new Vector2(100,100);
        }
        return (this.transform.position.x >= bottomLeft.x && this.transform.position.x <= topRight.x && this.transform.position.y >= bottomLeft.y && this.transform.position.y <= topRight.y);
    }
    
    /// <summary>
    /// Clamps x and y separately and leaves z untouched. For example, with corners (0,0) and
    /// (10,6), a position of (-2,8) becomes (0,6).
    /// </summary>
    public virtual void afterTrackingUpdate()
    {
        if (this.isEnabled)
        {
            Vector2 bottomLeft = getBottomLeft();
            Vector2 topRight = getTopRight();
            if (!(this.transform.position.x >= bottomLeft.x))
            {
                float newX = bottomLeft.x;
                Vector3 position = this.transform.position;
                position.x = newX;
                this.transform.position = position;
            }
            else if (!(this.transform.position.x <= topRight.x))
            {
                float newX = topRight.x;
                Vector3 position = this.transform.position;
                position.x = newX;
                this.transform.position = position;
            }
            if (!(this.transform.position.y >= bottomLeft.y))
            {
                float newY = bottomLeft.y;
                Vector3 position = this.transform.position;
                position.y = newY;
                this.transform.position = position;
            }
            else if (!(this.transform.position.y <= topRight.y))
            {
                float newY = topRight.y;
                Vector3 position = this.transform.position;
                position.y = newY;
                this.transform.position = position;
            }
        }
    }
    
    public virtual void Update()
    {
    }
    
    public virtual void Main()
    {
    }
}
