/*
 * Lets a tk2d UI item be dragged along one axis, optionally held within a track sprite. ButtonDown
 * hooks UpdateFenralinBtnPosition onto the UI manager's per-input update and records the gap
 * between the object and the touch. Each update then moves the object to the touch plus that gap
 * along the chosen axis, keeping its other coordinates. ButtonRelease or OnDisable unhooks the
 * handler, and isBtnActive keeps it from being added twice.
 */
using UnityEngine;

public class FenralinDraggableButton : tk2dUIDragItem 
{
    public bool isDragging = false;
    public tk2dBaseSprite track;
    /// <summary>
    /// Any value other than "x" is treated as the y axis.
    /// </summary>
    public string axis = "x";

    /// <summary>
    /// Infinity means no track was set, and the position is then left unclamped.
    /// </summary>
    float minPosition = Mathf.Infinity;
    float maxPosition = Mathf.Infinity;

    void Start()
    {
        if (track)
        {
            // The bounds sit 10 units inside each end of the track along the axis. For example, a
            // track centred at x=0 that is 200 wide gives -90..90. They are computed once, so
            // moving the track later has no effect.
            if (axis == "x")
            {
                minPosition = track.transform.position.x - (track.visibleSize.x / 2) + 10;
                maxPosition = track.transform.position.x + (track.visibleSize.x / 2) - 10;
            }
            else
            {
                minPosition = track.transform.position.y - (track.visibleSize.y / 2) + 10;
                maxPosition = track.transform.position.y + (track.visibleSize.y / 2) - 10;
            }
        }
    }

    void OnEnable()
    {
        if (uiItem)
        {
            uiItem.OnDown += ButtonDown;
            uiItem.OnRelease += ButtonRelease;
        }
    }


    void OnDisable()
    {
        if (uiItem)
        {
            uiItem.OnDown -= ButtonDown;
            uiItem.OnRelease -= ButtonRelease;
        }
        if (isBtnActive)
        {
            // The manager instance is only touched if one already exists.
            if (tk2dUIManager.Instance__NoCreate != null)
                tk2dUIManager.Instance.OnInputUpdate -= UpdateFenralinBtnPosition;
            isBtnActive = false;
        }
    }

    public void UpdateFenralinBtnPosition()
    {
        if (axis == "x")
            transform.position = CalculateNewPosX();
        else
            transform.position = CalculateNewPosY();

    }

    Vector3 CalculateNewPosX()
    {
        Vector2 pos = uiItem.Touch.position;

        // Get unityUICamera if it does not exist
        if (tk2dUIManager.Instance.UICamera == null)
        {
            tk2dUIManager.Instance.UICamera = Camera.main;
        }

        // The z passed is the camera-to-object depth, so the touch maps to a world point in the
        // object's plane.
        Vector3 v = tk2dUIManager.Instance.UICamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, transform.position.z - tk2dUIManager.Instance.UICamera.transform.position.z));
        v.z = transform.position.z;

        v.y = transform.position.y;
        // Adding the offset recorded at ButtonDown keeps the object from jumping under the finger.
        v.x += offset.x;
        if (minPosition != Mathf.Infinity && maxPosition != Mathf.Infinity)
            v.x = Mathf.Clamp(v.x, minPosition, maxPosition);

        return v;
    }

    Vector3 CalculateNewPosY()
    {
        Vector2 pos = uiItem.Touch.position;

        // Get unityUICamera if it does not exist
        if (tk2dUIManager.Instance.UICamera == null)
        {
            tk2dUIManager.Instance.UICamera = Camera.main;
        }

        Vector3 v = tk2dUIManager.Instance.UICamera.ScreenToWorldPoint(new Vector3(pos.x, pos.y, transform.position.z - tk2dUIManager.Instance.UICamera.transform.position.z));
        v.z = transform.position.z;

        v.x = transform.position.x;
        v.y += offset.y;
        if (minPosition != Mathf.Infinity && maxPosition != Mathf.Infinity)
            v.y = Mathf.Clamp(v.y, minPosition, maxPosition);

        return v;
    }

    public void ButtonDown()
    {
        if (!isBtnActive)
        {
            tk2dUIManager.Instance.OnInputUpdate += UpdateFenralinBtnPosition;
            isDragging = true;
        }
        isBtnActive = true;
        // Zeroed first so the calculation below returns the bare touch position. For example, with
        // the object at x=50 and the touch at x=40 the offset becomes 10, and dragging the touch
        // to 70 then places the object at 80.
        offset = Vector3.zero;
        if (axis == "x")
            offset = transform.position - CalculateNewPosX();
        else
            offset = transform.position - CalculateNewPosY();
    }

    public void ButtonRelease()
    {
        if (isBtnActive)
        {
            tk2dUIManager.Instance.OnInputUpdate -= UpdateFenralinBtnPosition;
            isDragging = false;
        }
        isBtnActive = false;
    }


}
