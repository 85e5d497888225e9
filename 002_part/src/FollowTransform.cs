/*
 * Copies the target's world position onto this object every frame, and also its forward direction
 * when faceForward is set, using the transform cached in Start.
 */
using System;
using UnityEngine;

[Serializable]
public class FollowTransform : MonoBehaviour
{
    public Transform targetTransform;
    public bool faceForward;
    private Transform thisTransform;

    public virtual void Start()
    {
        thisTransform = transform;
    }

    public virtual void Update()
    {
        thisTransform.position = targetTransform.position;
        if (faceForward)
        {
            thisTransform.forward = targetTransform.forward;
        }
    }
}
