/*
 * Listens for the "FBLoginFailed" event and then instantiates the FacebookErrorPopup resource
 * under the main camera's PopupsAnchor child, zeroing its local x and y. If the camera has no such
 * child, it builds a PopupsAnchor object with a middle-center tk2dCameraAnchor bound to that
 * camera and places the popup under it.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class FBFailurePopup : MonoBehaviour
{
    private FacebookConnector fbManager;

    public virtual void Start()
    {
        fbManager = (FacebookConnector)UnityEngine.Object.FindObjectOfType(typeof(FacebookConnector));
        EventManager.subscribe("FBLoginFailed", new CallableAction(onFBLoginFailed), this);
    }

    public virtual void onFBLoginFailed()
    {
        Debug.Log("popup.onFBLoginFailed");
        createPopup();
    }

    public virtual void createPopup()
    {
        Camera camera = Camera.main;
        Transform popupsAnchor = camera.transform.Find("PopupsAnchor");
        tk2dCameraAnchor cameraAnchor = null;
        GameObject anchorObject = null;
        GameObject popup = UnityEngine.Object.Instantiate(Resources.Load("FacebookErrorPopup")) as GameObject;
        if (popupsAnchor)
        {
            // Only x and y are zeroed after reparenting, so the popup keeps its z.
            popup.transform.parent = popupsAnchor;
            Vector3 localPosition = popup.transform.localPosition;
            localPosition.x = 0;
            popup.transform.localPosition = localPosition;
            Vector3 localPosition2 = popup.transform.localPosition;
            localPosition2.y = 0;
            popup.transform.localPosition = localPosition2;
            return;
        }
        // The new anchor gets the same name and is parented to the camera at the end of this
        // method, so a later popup finds it with Find and takes the early-return branch above.
        anchorObject = new GameObject("PopupsAnchor");
        cameraAnchor = (tk2dCameraAnchor)anchorObject.AddComponent(typeof(tk2dCameraAnchor));
        popup.transform.parent = cameraAnchor.transform;
        cameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
        cameraAnchor.AnchorCamera = camera;
        cameraAnchor.transform.parent = camera.transform;
    }

    public virtual void Main()
    {
    }
}
