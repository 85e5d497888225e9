/*
 * Makes a TrackingHud pulse by tweening its initialSize up by 0.5 on x and y and back again,
 * forever, until stopAnimating kills the running tween. Start must run before animate, because it
 * records the size to return to.
 */
using UnityEngine;

[System.Serializable]
public class PullIndicator : MonoBehaviour
{
	public int index;
	
	private Vector3 originalInitialSize;
	private TrackingHud trackingHud;
	private Holoville.HOTween.Tweener activeAnimation;

	public virtual void Start ()
	{
		trackingHud = (TrackingHud)GetComponent(typeof(TrackingHud));
		originalInitialSize = trackingHud.initialSize;
  }

	public virtual void Update ()
	{
	}

	public virtual void animate ()
	{
		Vector3 animateToSize;
		
		// For example, an original size of (1,1,0) grows to (1.5,1.5,0); z is left unchanged.
		animateToSize = originalInitialSize + new Vector3(0.5f,0.5f,0);
		
		activeAnimation = Holoville.HOTween.HOTween.To(trackingHud,0.5f,new Holoville.HOTween.TweenParms().Prop("initialSize",animateToSize).OnComplete(delegate() { 
			// Each half takes 0.5 s and the shrink's OnComplete calls animate again, so one pulse
			// lasts 1 s. activeAnimation is reassigned for each half, so stopAnimating kills
			// whichever half is running.
			activeAnimation = Holoville.HOTween.HOTween.To(trackingHud,0.5f,new Holoville.HOTween.TweenParms().Prop("initialSize",originalInitialSize).OnComplete(animate));
		}));
	}

	public virtual void stopAnimating ()
	{
		if (activeAnimation != null) activeAnimation.Kill();
	}
}
