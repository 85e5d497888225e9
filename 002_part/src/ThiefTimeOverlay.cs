/*
 * Runs the screen and audio effects of thief time. Awake builds four spinning sirens, one at each
 * corner of the HUD camera, from a template child that is then destroyed. Start swaps the main
 * camera's music for the thief track, seeks to the time already spent in action mode, and
 * subscribes to the action mode and time events. Near the end the overlay sprite blinks. At the
 * end the previous clip and its position are restored, the sirens are removed, and the overlay
 * destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;


[System.Serializable]
public class ThiefTimeOverlay : MonoBehaviour 
{
	private Config config;
	private tk2dSprite[] allSirens;
	private RectangleCrater crater;
	private tk2dCamera hudCamera;
	private tk2dSprite templateSiren;
	private tk2dBaseSprite sprite;
	private bool isBlinking;
	private float originalAlpha;
	private AudioSource inGameMusic;
	private AudioClip originalClip;
	private float originalClipTime;
	private PullBar pullBar;
	private bool isFrozen;
		
		public float blinkDuration;
		public AudioClip thiefTimeMusic;

	public ThiefTimeOverlay ()
	{
	}

	public virtual void Awake ()
	{
		config = (Config) FindObjectOfType(typeof(Config));
		inGameMusic = (AudioSource) Camera.mainCamera.GetComponent(typeof(AudioSource));
		templateSiren = (tk2dSprite) transform.Find("TemplateSiren").GetComponent(typeof(tk2dSprite));
		hudCamera = (tk2dCamera) GameObject.Find("hudCamera").GetComponent(typeof(tk2dCamera));
		sprite = (tk2dBaseSprite) GetComponent(typeof(tk2dBaseSprite));
		// Indexes 0 to 3 match the four createSiren calls below; the template is destroyed only
		// after every copy exists.
		allSirens = new tk2dSprite[4];
		createSiren(tk2dBaseSprite.Anchor.UpperLeft, 0);
		createSiren(tk2dBaseSprite.Anchor.UpperRight, 1);
		createSiren(tk2dBaseSprite.Anchor.LowerLeft, 2);
		createSiren(tk2dBaseSprite.Anchor.LowerRight, 3);
		// Kept so that blinking can restore the sprite's alpha.
		originalAlpha = sprite.color.a;
		Destroy(templateSiren.gameObject);
	}

	public virtual void Start ()
	{
		GameObject currentPlayer = GameObject.FindGameObjectWithTag("CurrentPlayer");
		Moonster currentMoonster = (Moonster)currentPlayer.GetComponent(typeof(Moonster));
		pullBar = currentMoonster.pullBar;
		
		crater = (RectangleCrater) FindObjectOfType(typeof(RectangleCrater));
		var v = crater.transform.localPosition; v.z = 0.1f; crater.transform.localPosition = v;
		// Saved before the swap so onEndOfThiefTime can resume the previous track where it
		// stopped.
		originalClip = inGameMusic.clip;
		originalClipTime = inGameMusic.time;
		inGameMusic.clip = thiefTimeMusic;
		inGameMusic.Play();
		// Seeks to the elapsed action time: with thiefDuration 20 and 15 seconds remaining, the
		// track starts 5 seconds in.
		inGameMusic.time = config.thiefDuration - pullBar.actionModeTimer.remainingTime;
		EventManager.subscribe("actionModeEnded", new System.Action(this.onEndOfThiefTime), this);
		EventManager.subscribe("actionModeAboutToEnd", new System.Action(this.onAboutToEnd), this);
		// Ending and deactivation lead to the same cleanup.
		EventManager.subscribe("actionModeDeactivated", new System.Action(this.onEndOfThiefTime), this);
		EventManager.subscribe("redo", new System.Action(this.onRedo), this);
		EventManager.subscribe("freezeTime", new System.Action(this.onFreezeTime), this);
		EventManager.subscribe("unFreezeTime", new System.Action(this.onUnFreezeTime), this);
	}

	public virtual void Update ()
	{
	}

	public virtual void createSiren (tk2dBaseSprite.Anchor anchorType, int index)
	{
		GameObject container = new GameObject();
		container.name = anchorType.ToString() + "_sirenHolder";
		// The container sits under the HUD camera, and its anchor pins it to the given corner.
		container.transform.parent = hudCamera.transform;
		var anchor = (tk2dCameraAnchor) container.AddComponent(typeof(tk2dCameraAnchor));
		anchor.AnchorCamera = hudCamera.camera;
		anchor.AnchorPoint = anchorType;
		tk2dSprite instanceSiren = (tk2dSprite) Instantiate(this.templateSiren);
		instanceSiren.transform.parent = container.transform;
		instanceSiren.name = "Siren";
		int randomStartingAngle = UnityEngine.Random.Range(0, 360);
		var v = instanceSiren.transform.localEulerAngles;
		v.z = randomStartingAngle; instanceSiren.transform.localEulerAngles = v;
		v = instanceSiren.transform.localEulerAngles;
		v.z = 0;
		instanceSiren.transform.localEulerAngles = v;
		Vector3 targetAngles = instanceSiren.transform.localEulerAngles;
		targetAngles.z = 360;
		allSirens[index] = instanceSiren;
		// One full turn per second without end: Incremental loops add another 360 degrees each
		// cycle, with linear easing.
		HOTween.To(instanceSiren.transform, 1,
			new TweenParms().Prop("localEulerAngles", targetAngles)
				.Loops(-1, LoopType.Incremental)
				.Ease(EaseType.Linear));
			
	}

	public virtual void onAboutToEnd ()
	{
		isBlinking = true;
		StartCoroutine(onAboutToEndCoRoutine());
	}

	public virtual IEnumerator onAboutToEndCoRoutine ()
	{
		// Each cycle hides the sprite after blinkDuration and restores originalAlpha after
		// another; it stops when isBlinking is cleared or the object is destroyed.
		while (isBlinking)
		{
			yield return new WaitForSeconds(blinkDuration);
			UnityEngine.Color targetColor = sprite.color;
			targetColor.a = 0; sprite.color = targetColor;
			yield return new WaitForSeconds(blinkDuration);
			UnityEngine.Color targetColor2 = sprite.color;
			targetColor2.a = originalAlpha; sprite.color = targetColor2;
		}
			
	}

	public virtual void onEndOfThiefTime ()
	{
		isBlinking = false;
		inGameMusic.clip = originalClip;
		inGameMusic.Play();
		inGameMusic.time = originalClipTime;
		foreach (tk2dSprite siren in allSirens)
			Destroy(siren.transform.parent.gameObject);
		Destroy(this.gameObject);
	}

	public virtual void onRedo ()
	{
		// After a redo the thief track restarts and is reseeked to the timer, but only while
		// action mode is still on.
		if (pullBar.inActionMode)
		{
			inGameMusic.Play();
			inGameMusic.time = config.thiefDuration - pullBar.actionModeTimer.remainingTime;
			Debug.LogWarning("this.inGameMusic.time = " + this.inGameMusic.time);
		}
	}

	public virtual void onFreezeTime ()
	{
		// The flag turns repeated freeze or unfreeze events into no-ops, so each pause is matched
		// by one play.
		if (!isFrozen)
		{
			isFrozen = true;
			Debug.LogWarning("ThiefTimeOverlay.onFreezeTime");
			inGameMusic.Pause();
		}
	}

	public virtual void onUnFreezeTime ()
	{
		if (isFrozen)
		{
			isFrozen = false;
			Debug.LogWarning("ThiefTimeOverlay.onUnFreezeTime");
			inGameMusic.Play();
		}
	}

	public virtual void Main ()
	{
	}
}
