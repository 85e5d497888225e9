using System;
using Boo.Lang.Runtime;
using UnityEngine;

/// <summary>
/// Shows the error popup whenever "FBLoginFailed" is raised.
/// </summary>
[Serializable]
public class FBFailurePopup : MonoBehaviour
{
    private FacebookConnector fbManager;

    public virtual void Start()
    {
        fbManager = (FacebookConnector)UnityEngine.Object.FindObjectOfType(typeof(FacebookConnector));
        EventManager.subscribe("FBLoginFailed", (Boo.Lang.ICallable)new CallableAction(onFBLoginFailed), this);
    }

    public virtual void onFBLoginFailed()
    {
        Debug.Log("popup.onFBLoginFailed");
        createPopup();
    }

    public virtual void createPopup()
    {
        Camera camera = Camera.main;
        Transform transform = ((Component)camera).transform.Find("PopupsAnchor");
        tk2dCameraAnchor tk2dCameraAnchor = null;
        GameObject gameObject2 = null;
        // Loaded and instantiated from Resources on every failure, so two failures create two
        // popups.
        GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("FacebookErrorPopup")) as GameObject;
        // When the camera already has a "PopupsAnchor" child, the popup is centered there and no
        // new anchor is made.
        if ((bool)transform)
        {
            gameObject.transform.parent = transform;
            int x = 0;
            Vector3 localPosition = gameObject.transform.localPosition;
            localPosition.x = x;
            gameObject.transform.localPosition = localPosition;
            int y = 0;
            Vector3 localPosition2 = gameObject.transform.localPosition;
            localPosition2.y = y;
            gameObject.transform.localPosition = localPosition2;
            return;
        }
        // Otherwise a centered camera anchor is built and parented to the camera; its name lets
        // later failures find and reuse it.
        gameObject2 = new GameObject("PopupsAnchor");
        tk2dCameraAnchor = (tk2dCameraAnchor)gameObject2.AddComponent(typeof(tk2dCameraAnchor));
        gameObject.transform.parent = ((Component)tk2dCameraAnchor).transform;
        tk2dCameraAnchor.AnchorPoint = tk2dBaseSprite.Anchor.MiddleCenter;
        tk2dCameraAnchor.AnchorCamera = camera;
        ((Component)tk2dCameraAnchor).transform.parent = ((Component)camera).transform;
    }

    public virtual void Main()
    {
    }
}
