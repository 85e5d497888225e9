/*
 * Runs collectible powerup pickups on the board. Static methods keep one pool of powerup types
 * shared by all instances: resetAvailableTypes fills the pool from content items, reshuffle deals
 * types from it to randomly chosen instances marked isRandom, and getRandomType removes each type
 * it deals. Each instance hides or shows itself by moving its renderers between layers 9 and 0,
 * and reacts to broadcast events for overlays, skipped animations and coach signs. When the
 * current player's Moonster enters the trigger, the powerup is used once, announced and handed to
 * that Moonster, and a blinking action frame can be shown on screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using SimpleJSON;
using UnityEngine;

[Serializable]
[ExecuteInEditMode]
public class CollectiblePowerup : MonoBehaviour
{
	/// <summary>
	/// Sum of incrementPowerupsPerTurn over all shuffle items, recomputed on every
	/// resetAvailableTypes call and used by reshuffle as the upper limit of instances to deal.
	/// </summary>
	[NonSerialized]
	static int randomCollectiblesPerTurn;
	
	public bool available;
	public bool isRandom;
	public PowerupTypes powerupType;
	public int numberOfMineDepotsToActivate;
	
	public float delayBetweenShuffle;
	public float shuffleDruation;
	
	public Vector3 mediumSize;
	public Vector3 bigSize;
	public Vector3 smallSize;
	
	public Vector3 backgroundMediumSize;
	public Vector3 backgroundBigSize;
	public Vector3 backgroundSmallSize;
	
	
	
	public AudioClip[] announcerSounds;
	
	public AudioClip collectionSound;
	
	/// <summary>
	/// Found lazily by resetAvailableTypes or Start and shared by all instances.
	/// </summary>
	[NonSerialized]
	private static Config config;
	
	private tk2dBaseSprite sprite;
	private tk2dBaseSprite frame;
	private bool frameAnimating;
	private Vector2 originalSize;
	
	/// <summary>
	/// Weighted draw pool: a type appears once per unit of its availableCount, and each draw
	/// removes one copy.
	/// </summary>
	[NonSerialized]
	private static List<PowerupTypes> availableTypes = new List<PowerupTypes>();
	
	private Tweener currentAnimation;
	private Tweener currentBackgroundAnimation;
	private Tweener currentBackgroundRotationAnimation;
	
	/// <summary>
	/// Set by the skipAnimation event and cleared at the start of each visual shuffle, so the
	/// running coroutine and tweens can stop early.
	/// </summary>
	private bool skippedAnimation = false;
	
	private tk2dBaseSprite activeBackground;
	private Annotation annotation;
	
	public static int getNumberOfCollectiblesPerTurn() {
		return randomCollectiblesPerTurn;
	}
	
	/// <summary>
	/// Draws a random entry, but a type with no everShuffled PlayerPrefs key replaces it; since the
	/// loop keeps overwriting, the last such type in the list wins. The chosen copy is removed from
	/// the pool and its key is saved, so that type is no longer forced on later draws.
	/// </summary>
	static PowerupTypes getRandomType()
	{	
		int index = UnityEngine.Random.Range(0, availableTypes.Count);
		
		string debugString = "getRandomType, availableTypes = ";
		for (int x=0; x<availableTypes.Count; x++) {
			debugString += availableTypes[x].ToString() + ",";
		}
		Debug.Log(debugString);
		
		PowerupTypes type = availableTypes[index];
		
		foreach (PowerupTypes availableType in availableTypes)
		{
			if (!PlayerPrefs.HasKey ("everShuffled"+availableType.ToString())) {
				Debug.Log ("selecting newly unlocked powerup: "+availableType.ToString());
				type = availableType;
				// IndexOf returns the first copy of the type, which is the one removed below.
				index = availableTypes.IndexOf(type);
			}
		}
		
		availableTypes.RemoveAt(index);
		
		PlayerPrefs.SetString ("everShuffled"+type.ToString(), "true");
		
		return type;
	}
	
	/// <summary>
	/// Rebuilds the pool from unlocked items flagged includeInShuffle. An item with availableCount
	/// 3 adds three copies, so it is three times as likely to be drawn as an item added once.
	/// </summary>
	public static  void resetAvailableTypes()
	{
		if (!config) config = (Config)FindObjectOfType(typeof(Config));
		
		availableTypes = new List<PowerupTypes>();
		randomCollectiblesPerTurn = 0;
		
		foreach (JSONNode item in ContentManager.getAllItems())
		{
			JSONClass itemObj = item.AsObject;
			
			if (itemObj["includeInShuffle"].AsBool && itemObj["isUnlocked"].AsBool) {
				// Ids are stored with a powerup_ prefix; the rest is looked up as a type name.
				string powerupName = itemObj["id"].Value.Replace ("powerup_", string.Empty);
				int availableCount = itemObj["availableCount"].AsInt;
				if (availableCount == 0)
				{
					// no available count specified, default to 1.
					availableCount = 1;
				}
				
				for (int x=availableCount; x>0; x--) {
					availableTypes.Add (PowerupManager.getPowerupTypeByName(powerupName));
				}
				
				randomCollectiblesPerTurn += itemObj["incrementPowerupsPerTurn"].AsInt;
			}
		}
		
		string debugString = "end of resetAvailableTypes, availableTypes = ";
		for (int x=0; x<availableTypes.Count; x++) {
			debugString += availableTypes[x].ToString() + ",";
		}
		Debug.Log(debugString);
	}
	
	public static CollectiblePowerup[] getAllInstances()
	{
		return (CollectiblePowerup[])FindObjectsOfType(typeof(CollectiblePowerup));
	}
	
	public static List<CollectiblePowerup> getActiveRandomInstances()
	{
		List<CollectiblePowerup> list = new List<CollectiblePowerup>();
		foreach (CollectiblePowerup power in CollectiblePowerup.getAllInstances())
		{
			if (power.isRandom && power.available)
			{
				list.Add (power);
			}
		}
		return list;
	}
	
	/// <summary>
	/// Random instances are disabled before reshuffle, so the active list reshuffle reads is empty
	/// and no type is excluded on this path.
	/// </summary>
	public static void onStartOfTurn() {
		foreach (CollectiblePowerup power in getActiveRandomInstances())
		{
			power.setEnabled(false);
		}
		
		reshuffle();
	}
	
	/// <summary>
	/// Rebuilds the pool, then picks one of the random instances that are still active and strips
	/// every copy of its type from the pool, so that type is not dealt again this time. All random
	/// instances are then hidden, and instances that are not random stay hidden only if their type
	/// is locked.
	/// </summary>
	public static void reshuffle ()
	{
		resetAvailableTypes();
		List<CollectiblePowerup> previouslyRandomInstances = getActiveRandomInstances();
		CollectiblePowerup power = null;
		int randomIndex;
		
		if (previouslyRandomInstances.Count > 0) {
			randomIndex = UnityEngine.Random.Range(0, previouslyRandomInstances.Count);
			power = previouslyRandomInstances[randomIndex];
			
			while (availableTypes.IndexOf(power.powerupType) != -1) {
				availableTypes.RemoveAt(availableTypes.IndexOf(power.powerupType));	
			}
		}
		
		// hide all random ones
		List<CollectiblePowerup> randomInstances = new List<CollectiblePowerup>();
		foreach (CollectiblePowerup tempPower in getAllInstances())
		{
			// power is reused here, so after this loop it no longer holds the instance picked
			// above.
			power = tempPower;
			if (power.isRandom) {
				power.setEnabled(false);
				randomInstances.Add(power);
			} else {
				if (!power.isUnlocked()) power.setEnabled(false);
			}
		}
		
		// Deals at most randomCollectiblesPerTurn, and never more than there are random instances
		// or types left to draw. Each pick is removed so no instance is dealt twice.
		for (int x=randomCollectiblesPerTurn; x>0 && randomInstances.Count>0 && availableTypes.Count>0; x--)
		{
			randomIndex = UnityEngine.Random.Range(0, randomInstances.Count);
			power = randomInstances[randomIndex];
			randomInstances.RemoveAt(randomIndex);
			power.setEnabled(true);
			
			power.randomize();
		}
	}
	
	/// <summary>
	/// Compares positions as Vector2, so depth is ignored; returns null when no random instance is
	/// active.
	/// </summary>
	public static CollectiblePowerup getClosestPowerup(Vector2 targetPosition)
	{
		CollectiblePowerup selectedPower = null;
		float lowestValue = float.PositiveInfinity;
		foreach (CollectiblePowerup power in getActiveRandomInstances())
		{
			float distance = Vector2.Distance(power.transform.position, targetPosition);
			if (distance < lowestValue)
			{
				selectedPower = power;	
				lowestValue = distance;
			}
		}
		
		return selectedPower;
	}
	
	public virtual bool isUnlocked ()
	{
		return ContentManager.isContentItemUnlocked("powerup_" + powerupType.ToString());
	}
	
	/// <summary>
	/// Hides the optional PowerupBackground child until a shuffle shows it, and fills the shared
	/// sprite collection from the first instance that wakes with none set.
	/// </summary>
	public virtual void Awake()
	{
		Transform tempActiveBackground;
		
		tempActiveBackground = transform.Find("PowerupBackground");
		
		sprite = (tk2dBaseSprite)GetComponent (typeof(tk2dBaseSprite));
		
		if (!PowerupManager.powerupSpriteCollection) PowerupManager.powerupSpriteCollection = sprite.Collection;
		
		if (tempActiveBackground)
		{
			activeBackground = (tk2dBaseSprite)tempActiveBackground.GetComponent(typeof(tk2dBaseSprite));
			activeBackground.gameObject.SetActive(false);
		}
		
		// Depth is set to 0 here; the shuffle, skip and overlay code later move the sprite to -5,
		// -2 or -2.5.
		Vector3 localPosition = transform.localPosition;
		localPosition.z = 0;
		transform.localPosition = localPosition;
		
		EventManager.subscribe("showOverlay", onShowOverlay, this);
		EventManager.subscribe ("powerupSelectedDone", onHideOverlay, this);
		
		EventManager.subscribe("skipAnimation", onSkipAnimation, this);
	}
	
	/// <summary>
	/// Overrides are applied only in play mode, because the component also runs in the editor. The
	/// sprite size is read after them and kept so onHideOverlay can restore it.
	/// </summary>
	public virtual void Start() {
		if (!config) config = (Config)FindObjectOfType(typeof(Config));
		
		if (Application.isPlaying) {
			config.applyOverrides (this);
		}
		
		originalSize = sprite.visibleSize;
		
		EventManager.subscribe("hideCoachSign", hideAnnotation, this);
	}
	
	public virtual void Update()
	{
		
	}
	
	public virtual void OnRenderObject()
	{
		
	}
	
	/// <summary>
	/// available is cleared before anything else, so later triggers do nothing until the powerup is
	/// dealt again. Only the current player's Moonster can collect it.
	/// </summary>
	public virtual void OnTriggerEnter(Collider other) {
		
		Moonster moon = (Moonster)other.GetComponent (typeof(Moonster));
		if (available && moon && moon.isCurrentPlayer) {
			available = false;
			moon.playMoonsterAnimation("yummy");
			
			moon.collectedSomethingThisPull = true;
			
			hide ();
			activatePower (moon);
			
			EventManager.subscribe("collectiblePowerupTimerDone", hideFrame, this);
		}
	}
	public virtual void setType (PowerupTypes value)
	{
		powerupType = value;
	}
	
	public virtual void randomize ()
	{
		setType(getRandomType());
		Debug.Log ("randomize: "+this.powerupType);
	}
	
	/// <summary>
	/// Runs the side effects of the current type first, then broadcasts the type in an array, plays
	/// the announcer clip at the main camera if one was found, and finally hands the type to the
	/// Moonster.
	/// </summary>
	public virtual void activatePower(Moonster moonster)
	{
		AudioClip announcerSound = getAnnouncerSound();
		
		if (powerupType == PowerupTypes.Mines) {
			MineDepot.randomlyEnable(numberOfMineDepotsToActivate);
		}
		
		if (powerupType == PowerupTypes.Respawn) EventManager.trigger("fullRespawn");
		
		EventManager.trigger("collectiblePowerupActivated", new UnityScript.Lang.Array(new object[] {powerupType}));
		
		if (announcerSound) AudioSource.PlayClipAtPoint(announcerSound, Camera.mainCamera.transform.position);
		
		moonster.activatePowerup(powerupType);
	}
	
	/// <summary>
	/// Keeps available and visibility together; reshuffle and onStartOfTurn use this and do not
	/// call show or hide directly.
	/// </summary>
	public virtual void setEnabled(bool value)
	{
		available = value;
		if (value) show ();
		else hide ();
	}
	
	public virtual void show ()
	{
		Component[] toShow = GetComponentsInChildren(typeof(Renderer));
		foreach (Component item in toShow)
		{
			item.gameObject.layer = 0;
		}
		
		this.gameObject.layer = 0;
	}
	
	public virtual void hide ()
	{
		Component[] toHide = GetComponentsInChildren(typeof(Renderer));
		foreach (Component item in toHide)
		{
			item.gameObject.layer = 9;
		}
		
		this.gameObject.layer = 9;
	}
	
	/// <summary>
	/// Random powerups are hidden while the overlay is up; the others are drawn at 1.5 by 1.5.
	/// </summary>
	public virtual void onShowOverlay() {
		if (isRandom) hide();
		else sprite.visibleSize = new Vector3(1.5f,1.5f,1);
	}
	
	/// <summary>
	/// Undoes onShowOverlay: shows the powerup again only if it can still be collected and restores
	/// the size saved in Start.
	/// </summary>
	public virtual void onHideOverlay() {
		if (available) show();
		sprite.visibleSize = originalSize;
		
		Vector3 localPosition = sprite.transform.localPosition;
		localPosition.z = -2.5f;
		sprite.transform.localPosition = localPosition;
		
		if (activeBackground) activeBackground.gameObject.SetActive(false);
	}
	
	
	/// <summary>
	/// Opens the action frame under TopCenter and waits 60% of the configured duration before it
	/// starts to blink; with a superJackpotDuration of 10 it blinks after 6 seconds. Any other type
	/// keeps time at 0 and blinks at once.
	/// </summary>
	public virtual IEnumerator showFrame(PowerupTypes powerupType)
	{
		float time = 0;
		// actionframe
		frame = (tk2dBaseSprite)((GameObject)Instantiate(Resources.Load("ActionFrame") as GameObject)).GetComponent (typeof(tk2dBaseSprite));
		frame.transform.parent = GameObject.Find ("TopCenter").transform;
		frame.transform.localPosition = new Vector3 (0, 0, -2);
		
		setFrameSize();
		
		if (powerupType == PowerupTypes.SuperJackpot) time = config.superJackpotDuration * 0.6f;
		else if (powerupType == PowerupTypes.SuperSundrop) time = config.superSundropDuration * 0.6f;
		else if (powerupType == PowerupTypes.Multiply) time = config.multiplyDuration * 0.6f;
		
		yield return new WaitForSeconds(time);
		
		StartCoroutine(blinkFrame ());
	}
	
	/// <summary>
	/// Stops the blink loop and destroys the frame; the loop ends at its next check.
	/// </summary>
	public virtual void hideFrame()
	{
		frameAnimating = false;
		if (frame) Destroy (frame.gameObject);
	}
	
	/// <summary>
	/// Stretches the frame along one axis to fit the target aspect. If the target is taller than
	/// 1.5, height becomes targetHeight*nativeWidth/targetWidth, so a 640x1136 target on a 640 wide
	/// native gives 640x1136. If not, width becomes targetWidth*nativeHeight/targetHeight, so a
	/// 1024x768 target with a 640x960 native gives 1280x960.
	/// </summary>
	public virtual void setFrameSize ()
	{
		float oldHeight;
		float oldWidth;
		
		float diffHeight;
		float diffWidth;
		
		float nativeWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionWidth;
		float nativeHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionHeight;
		
		float targetWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.x;
		float targetHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.y;
		
		Vector3 frameSize;
		
		if (targetHeight/targetWidth > 1.5f)
		{
			oldHeight = targetHeight * nativeWidth / targetWidth;
			diffHeight = oldHeight - nativeHeight;
			
			float newHeight = nativeHeight + diffHeight;
			
			frameSize = frame.visibleSize;
			frameSize.y = newHeight;
			frame.visibleSize = frameSize;
			
			float newWidth = nativeWidth;
			
			frameSize = frame.visibleSize;
			frameSize.x = newWidth;
			frame.visibleSize = frameSize;
		}
		else
		{
			// The width set first is overwritten by the last assignment, so the result is
			// nativeWidth + diffWidth.
			oldWidth = targetWidth * nativeHeight / targetHeight;
			diffWidth = oldWidth - nativeWidth;
			
			float newWidth = frame.visibleSize.x + diffWidth;
			frameSize = frame.visibleSize;
			frameSize.x = newWidth;
			frame.visibleSize = frameSize;
			
			float newHeight = nativeHeight;
			frameSize = frame.visibleSize;
			frameSize.y = newHeight;
			frame.visibleSize = frameSize;
			
			float newWidth2 = nativeWidth + diffWidth;
			frameSize = frame.visibleSize;
			frameSize.x = newWidth2;
			frame.visibleSize = frameSize;
		}
	}
	
	/// <summary>
	/// Each cycle shows the frame at alpha 0.1 for 0.25 s and at full alpha for 0.1 s. The frame
	/// checks let the loop outlive a destroyed frame until frameAnimating is cleared.
	/// </summary>
	public virtual IEnumerator blinkFrame()
	{
		frameAnimating = true;
		
		while (frameAnimating) {
			
			if (frame) frame.color = new Color(frame.color.r, frame.color.g, frame.color.b, 0.1f);
				
			yield return new WaitForSeconds(0.25f);
			
			if (frame) frame.color = new Color(frame.color.r, frame.color.g, frame.color.b, 1);
				
			yield return new WaitForSeconds(0.1f);
			
		}
		
	}
	
	/// <summary>
	/// Points the current coach at this powerup and shows a Collectible annotation under its
	/// parent; hideAnnotation closes it on hideCoachSign.
	/// </summary>
	public virtual void showAnnotation ()
	{
		CoachManager.getCurrentCoach().setTarget(gameObject);
		annotation = AnnotationManager.getAnnotation(gameObject, gameObject.transform.parent, AnnotationTypes.Collectible);
		
		StartCoroutine(annotation.show());
	}
	
	public virtual void hideAnnotation ()
	{
		if (annotation && annotation.isShowing) annotation.hide();
	}

	/// <summary>
	/// Cycles the sprite through all collectible powerup sprites, then settles on the dealt type
	/// and grows it. The pass count is cut down to a whole number: shuffleDruation 3, five items
	/// and delayBetweenShuffle 0.1 give 6 passes, or 30 swaps. It uses activeBackground without a
	/// check, so it relies on the PowerupBackground child found in Awake.
	/// </summary>
	public virtual IEnumerator visualyShufflePowers (bool isLast)
	{
		List<PowerupTypes> powerupItems = ContentManager.getAllCollectiblePowerupItems(true);
		int maxLoop = (int)(shuffleDruation/(powerupItems.Count*delayBetweenShuffle));
		
		Vector3 targetSize = bigSize;
		Vector3 backgroundTargetSize = backgroundBigSize;
		skippedAnimation = false;
		
		show();
		
		int tempPositionValue = -5;
		Vector3 tempLocalPosition = sprite.transform.localPosition;
		tempLocalPosition.z = tempPositionValue;
		sprite.transform.localPosition = tempLocalPosition;
		
		sprite.visibleSize = mediumSize;
		activeBackground.gameObject.SetActive(true);
		activeBackground.visibleSize = backgroundMediumSize;
		
		for (int i = 0; i<maxLoop && !skippedAnimation; i++) {
			foreach (PowerupTypes type in powerupItems) {
				if (skippedAnimation) break;
				sprite.SetSprite (PowerupManager.getPowerupSpriteName(type));
				yield return new WaitForSeconds(delayBetweenShuffle);
			}
		}
		
		// Set even when skipped, so the dealt type is always shown at the end.
		sprite.SetSprite(PowerupManager.getPowerupSpriteName(powerupType));
		
		// On a skip no tween starts here; onSkipAnimation has already put the sprite and
		// background in their final state.
		if (!skippedAnimation) {
			currentAnimation = HOTween.To (sprite, 0.4f, new TweenParms().Prop("visibleSize", targetSize).OnComplete(delegate(){onVisualyShufflePowersDone(isLast);}));
			currentBackgroundAnimation = HOTween.To (activeBackground, 0.4f, new TweenParms().Prop("visibleSize", backgroundTargetSize));
		}
	}
	
	/// <summary>
	/// Shrinks the sprite and background to their small sizes after a 0.2 s delay. When the shrink
	/// ends it moves the sprite to depth -2 and turns the background once over 10 seconds.
	/// completeShuffleSequence fires only from the instance marked last, and only if no skip
	/// happened.
	/// </summary>
	public virtual void onVisualyShufflePowersDone (bool isLast)
	{
		Vector3 targetSize = smallSize;
		Vector3 backgroundTargetSize = backgroundSmallSize;
		
		int tempPositionValue;
		Vector3 tempLocalPosition;
		
		if (!skippedAnimation) {
			currentBackgroundAnimation = HOTween.To (activeBackground, 0.25f, new TweenParms().Prop("visibleSize", backgroundTargetSize).Delay(0.2f));
			
			currentAnimation = HOTween.To (sprite, 0.25f, new TweenParms().Prop("visibleSize", targetSize).Delay(0.2f).OnComplete(delegate(){
				tempPositionValue = -2;
				tempLocalPosition = sprite.transform.localPosition;
				tempLocalPosition.z = tempPositionValue;
				sprite.transform.localPosition = tempLocalPosition;
				
				currentBackgroundRotationAnimation = HOTween.To (activeBackground.transform, 10, new TweenParms().Prop ("localEulerAngles", new Vector3(0, 0, 360)));
				
				if (isLast) EventManager.trigger("completeShuffleSequence");
			}));
		}
	}
	
	/// <summary>
	/// Every instance records the skip, but only random, available ones jump to the end of the
	/// shuffle: running tweens are killed, the small sizes and final sprite are set, and the
	/// powerup is shown.
	/// </summary>
	public virtual void onSkipAnimation () {
		skippedAnimation = true;
		
		if (isRandom && available) {
			if (currentAnimation != null) currentAnimation.Kill();
			if (currentBackgroundAnimation != null) currentBackgroundAnimation.Kill();
			if (currentBackgroundRotationAnimation != null) currentBackgroundRotationAnimation.Kill();
			
			sprite.visibleSize = smallSize;
			
			int tempPositionValue = -5;
			Vector3 tempLocalPosition = sprite.transform.localPosition;
			tempLocalPosition.z = tempPositionValue;
			sprite.transform.localPosition = tempLocalPosition;
			
			activeBackground.gameObject.SetActive(true);
			activeBackground.visibleSize = backgroundSmallSize;
			
			sprite.SetSprite(PowerupManager.getPowerupSpriteName(powerupType));
			show ();
		}
	}
	
	/// <summary>
	/// Types not listed here get black.
	/// </summary>
	public static Color getAssocietedColor (PowerupTypes power)
	{
		switch (power)
		{
			
			case PowerupTypes.Multiply:
				return new Color32(108,230,217, 102);
				
			case PowerupTypes.Mines:
				return new Color32(255,55,59, 102);
				
			case PowerupTypes.SuperJackpot:
			case PowerupTypes.Respawn:
				return new Color32(108,230,217, 102); // blue
				
			case PowerupTypes.BulletTime:
				return new Color32(219,180,239, 102);
		}
		
		return Color.black;
	}
	
	/// <summary>
	/// Looks for a clip named Announcer_ plus the type name; if several match, the last one is
	/// used. If none match it logs an error and returns null, which activatePower checks before
	/// playing.
	/// </summary>
	public virtual AudioClip getAnnouncerSound()
	{
		AudioClip clip = null;
		string fileName = "Announcer_" + powerupType.ToString ();
		
		foreach (AudioClip item in announcerSounds)
		{
			if (item.name == fileName) clip = item;
		}
		
		if (clip) return clip;
		
		else {
			Debug.LogError ("Trying to play announcer sound "+fileName+", but the sound file is not found!");
			return null;
		}
	}
}
