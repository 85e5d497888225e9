/*
 * A child collider of an annotation that points its TrackingHud at that annotation and reports
 * triggers to it marked as obstructing, which reverses the tilt direction.
 */
using System;
using UnityEngine;

[Serializable]
public class AnnotationBottomCollider : MonoBehaviour
{
    public Annotation annontation;

    public AnnotationBottomCollider () {}

    public virtual void Start()
    {
        annontation = (Annotation)transform.parent.GetComponent(typeof(Annotation));
        ((TrackingHud)GetComponent(typeof(TrackingHud)))._trackedObject = annontation.gameObject;
    }

    public virtual void OnTriggerStay(Collider other)
    {
        annontation.onTriggerDetected(other, true);
    }
}
