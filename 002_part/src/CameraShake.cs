/*
 * Holds a decaying shake strength. shake starts it unless a shake is already running, and each
 * getShakeOffset call returns a random offset no longer than the current strength, then lowers the
 * strength by shakeDecay.
 */
using UnityEngine;

[System.Serializable]
public class CameraShake : MonoBehaviour
{
    public float shakeDecay;
    public float startingShakeIntensity;
    public bool isShaking;
    private float shakeIntensity;

    public virtual void Start()
    {
    }

    public virtual Vector2 getShakeOffset()
    {
        Vector2 shakeOffset = new Vector2();

        if (shakeIntensity > 0)
        {
            // Random.onUnitSphere is three-dimensional and the conversion to Vector2 drops z. With
            // a start of 1 and a decay of 0.25, the strengths are 1, 0.75, 0.5 and 0.25, then the
            // fifth call returns zero and clears isShaking.
            shakeOffset = Random.onUnitSphere*shakeIntensity;
            shakeIntensity -= shakeDecay;
        }
        else
            isShaking = false;

        return shakeOffset;
    }

    public virtual void shake()
    {
        if (!isShaking)
        {
            print("SHAKE!");
            shakeIntensity = startingShakeIntensity;
            isShaking = true;
        }
    }

    public virtual void Main()
    {
    }
}
