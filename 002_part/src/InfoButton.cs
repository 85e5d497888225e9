/*
 * Toggles a pressed state on each click, tints the child text icon dark when pressed and white
 * when released, and broadcasts each real change. A "coachDone" event forces it back to released.
 */
using UnityEngine;

[System.Serializable]
public class InfoButton : ButtonExtension
{
	private tk2dTextMesh buttonIcon;
	private bool isPressed;
	
	public override void onAwake()
	{
		buttonIcon = (tk2dTextMesh)transform.GetComponentInChildren(typeof(tk2dTextMesh));
		
		EventManager.subscribe("coachDone", onCoachDone, this);	
	}
	
	public override void onClick()
	{
		setPressed(!isPressed);
	}
	
	public virtual void onCoachDone()
	{
		setPressed(false);
	}
	
	public virtual bool getPressed()
	{
		return isPressed;
	}
	
	public virtual void setPressed(bool value)
	{
		// Only a real change recolours the icon and fires the event, so setting the current value
		// again broadcasts nothing.
		if(isPressed != value)
		{
			isPressed = value;
			
			if(isPressed)	
				buttonIcon.color = new Color32(7, 60, 58, 255);			
			else
				buttonIcon.color = new Color32(255, 255, 255, 255); 			
				
			EventManager.trigger("powerupInfoButtonStateChange", new UnityScript.Lang.Array(new object[] { value }));
		}
	}
}
