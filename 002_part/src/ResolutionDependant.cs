/*
 * At start, sets the tk2dCamera's zoom to its target resolution width divided by a reference width
 * of 1000, so a target width of 2000 gives a zoom of 2.
 */
using UnityEngine;
using System;

[Serializable]
public class ResolutionDependant : MonoBehaviour
{
	private int resolutionFactor;
	private tk2dCamera cameraComponent;
	
	public ResolutionDependant()
	{
		resolutionFactor = 1000;
	}
	
	public virtual void Start()
	{
		cameraComponent = (tk2dCamera)GetComponent(typeof(tk2dCamera));
		float targetWidth = cameraComponent.TargetResolution.x;
		cameraComponent.ZoomFactor = targetWidth / resolutionFactor;
		Debug.Log("this.cameraComponent.ZoomFactor = " + cameraComponent.ZoomFactor);
	}
	
	public virtual void Update()
	{
	}
	
}
