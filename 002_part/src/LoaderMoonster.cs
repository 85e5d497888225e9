/*
 * Rolls a moonster back and forth on a loading screen: its position tweens along x while the face
 * and texture turn by the matching arc angle, and each finished roll starts the next in the
 * opposite direction. Start records the starting pose and applies any saved appearance before the
 * first roll.
 */
using UnityEngine;
using Holoville.HOTween;

[System.Serializable]
public class LoaderMoonster : MonoBehaviour
{
	//variables
	public float rollingDistance;
	
	public float rollingDuration;
	
	public float rollingRadius;
	
	public bool leftToRight;
	
	public EaseType easing;
	
	private Transform faceTransform;
	
	private Transform textureTransform;
	
	private Vector3 initialPosition;
	
	private Vector3 initialRotation;
	
	private MoonsterAppearance moonsterAppearance;
	
	//methods
	public void Start ()
	{
		moonsterAppearance = (MoonsterAppearance)FindObjectOfType(typeof(MoonsterAppearance));
		
		faceTransform = transform.Find("Face").transform;
		textureTransform = transform.Find("Texture").transform;
		
		initialPosition = transform.localPosition;
		initialRotation = faceTransform.localEulerAngles;	
		
		//checks to see if there is an existing MoonsterAppearance to display, uses default loader if there doesn't
			if (PlayerPrefs.HasKey("myMoonsterAppearance"))
			{
				moonsterAppearance.predefined = false;
				moonsterAppearance.load(SimpleJSON.JSON.Parse(PlayerPrefs.GetString("myMoonsterAppearance")));
			}
			
		// Forces the first roll to go rightward, whatever value was set in the editor.
		leftToRight = true;
		
		startRoll();
	}
	
	public void startRoll ()
	{
		var endPosition = transform.localPosition;
		var endRotation = faceTransform.localEulerAngles;
		
		if (leftToRight)
		{
			endPosition.x += rollingDistance;
			// Rolling without slipping: distance over radius gives radians, and 57.29578 converts
			// them to degrees; e.g. distance 2 and radius 1 turn about 114.6 degrees, with z
			// decreasing when moving right.
			endRotation.z -= (rollingDistance / rollingRadius) * 57.29578f;
		}
		else
		{
			endPosition.x -= rollingDistance;
			endRotation.z += (rollingDistance / rollingRadius) * 57.29578f;
		}
		
		HOTween.To(transform, rollingDuration, new TweenParms().Prop("localPosition", endPosition).Ease(easing).OnComplete(onRollComplete));
		HOTween.To(faceTransform, rollingDuration, new TweenParms().Prop("localEulerAngles", endRotation).Ease(easing));
		HOTween.To(textureTransform, rollingDuration, new TweenParms().Prop("localEulerAngles", endRotation).Ease(easing));
	}
	
	public void onRollComplete ()
	{
		leftToRight = (!leftToRight);
		
		if (leftToRight)
		{
			// After each out-and-back cycle the pose is reset to the recorded start, so every
			// rightward roll begins from the same place.
			transform.localPosition = initialPosition;
			faceTransform.localEulerAngles = initialRotation;
			textureTransform.localEulerAngles = initialRotation;
		}
		
		startRoll();
	}
}
