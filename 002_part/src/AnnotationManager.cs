/*
 * Returns an annotation of the given type under a parent transform, reusing one found by name or
 * creating it from a prefab.
 */
using System;
using UnityEngine;

[Serializable]
public class AnnotationManager : MonoBehaviour
{
    public AnnotationManager() {}

    public static Annotation getAnnotation(GameObject target, Transform transformParent, AnnotationTypes type)
    {
        string annotationName = "Annotation_" + type;

        // The match is by GameObject name, so reuse works only while the name stays "Annotation_"
        // plus the type.
        var annotation = System.Array.Find(transformParent.GetComponentsInChildren<Annotation>(), child => child.gameObject.name == annotationName);

        if (annotation == null || annotation.gameObject.name != annotationName)
        {
            // Loads the prefab from Resources/Annotations; the target is set only here, so a
            // reused annotation keeps the target it was created with.
            annotation = (Annotation)((GameObject) GameObject.Instantiate(Resources.Load("Annotations/" + annotationName) as GameObject)).GetComponent(typeof(Annotation));
            annotation.gameObject.name = annotationName;
            annotation.transform.parent = transformParent;
            annotation.trackingHud._trackedObject = target;
            annotation.transform.localPosition = Vector3.zero;
        }

        return annotation;
    }
}
