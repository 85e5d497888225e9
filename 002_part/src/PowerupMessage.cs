/*
 * Shows a short-lived powerup notice and removes it by raising the hidePowerupMessage event rather
 * than destroying itself. Start waits secondsToHide and then raises that event, independently of
 * any animation. showWithAnimation fades the icon, label and background in over animationDuration.
 * When the background fade ends it waits secondsToHide, then hideAnimation fades all three out and
 * raises the event on completion.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class PowerupMessage : MonoBehaviour {

	public float secondsToHide;
	public float animationDuration;
	
	private PowerupManager powerupManager;
	private tk2dSprite backgroundSprite;
	private tk2dSprite powerupIcon;
	private tk2dTextMesh powerupLabel;
	private TurnLogic turnLogic;
	
	public virtual IEnumerator Start () {
		powerupManager = (PowerupManager) FindObjectOfType(typeof(PowerupManager));
		turnLogic = (TurnLogic) FindObjectOfType(typeof(TurnLogic));
		
		backgroundSprite = (tk2dSprite) GetComponent(typeof(tk2dSprite));
		powerupIcon = (tk2dSprite) transform.Find("PowerupIcon").GetComponent(typeof(tk2dSprite));
		powerupLabel = (tk2dTextMesh) powerupIcon.GetComponentInChildren(typeof(tk2dTextMesh));
		
		// When the current moonster holds the Guide powerup, the icon is switched to the Booster
		// sprite.
		if (turnLogic.currentPlayersMoonster.hasPowerup(PowerupTypes.Guide)) powerupIcon.SetSprite("Booster");
		
		yield return new WaitForSeconds(secondsToHide);
		hide();
	}
	
	public virtual void Update () {
	}
	
	public virtual void hide() {
		EventManager.trigger("hidePowerupMessage");
	}
	
	public virtual void showWithAnimation() {
		Color opaqueColor = new Color(1, 1, 1, 1);
		// The label keeps its own RGB color; only its alpha is driven to 1.
		Color textOpaqueColor = powerupLabel.color;
		textOpaqueColor.a = 1;
		
		HOTween.To(powerupIcon, animationDuration, new TweenParms().Prop("color", opaqueColor));
		HOTween.To(powerupLabel, animationDuration, new TweenParms().Prop("color", textOpaqueColor));
		// Only the background tween's completion continues the sequence, relying on the icon and
		// label tweens finishing at the same time since all three use animationDuration.
		HOTween.To(backgroundSprite, animationDuration, new TweenParms().Prop("color", opaqueColor).OnComplete(delegate() {
			StartCoroutine(hideAnimationAfterDelay());
		}));
	}
	
	private IEnumerator hideAnimationAfterDelay() {
		yield return new WaitForSeconds(secondsToHide);
		hideAnimation();
	}
	
	public virtual void hideAnimation() {
		Color transparentColor = new Color(1, 1, 1, 0);
		Color textTransparentColor = powerupLabel.color;
		textTransparentColor.a = 0;
		
		HOTween.To(powerupIcon, animationDuration, new TweenParms().Prop("color", transparentColor));
		HOTween.To(powerupLabel, animationDuration, new TweenParms().Prop("color", textTransparentColor));
		HOTween.To(backgroundSprite, animationDuration, new TweenParms().Prop("color", transparentColor).OnComplete(delegate() {
			hide();
		}));
	}
}
