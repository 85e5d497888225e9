using UnityEngine;
using System.Collections;
using System.Collections.Generic;
/// <summary>
/// Overview shows a wide viewpoint that lets the player know where he is relative to the bonus coverage and power ups 
/// before he chooses a path.
/// </summary>
[System.Serializable]
public class OverviewLayer : MonoBehaviour{

	/// <summary>
	/// The overview zoom. Different from the standard gameplay zoom, that allows player to see all there is to see, but not overwhelmingly.
	/// </summary>
	public float overviewZoom;
	
	/// <summary>
	/// The camera position. Where should the camera be looking, this is specific because the default camera position is a little bit off.
	/// </summary>
	public Vector2 cameraPosition;
	
	public AudioClip[] raffleSounds;
	public AudioClip overviewMusic;
	private ZoomAndPan zoomAndPan;
	private bool isShowing = false;
	
	private MoonsterLabel[] moonsterLabels;
	private PlayerHud[] playerHuds;
	private PullBar currentMoonsterPullBar;
	private Config config;
	private TutorialLogic tutorialLogic;
	
	private Annotation playerMoonsterAnnotation;
	private Annotation rivalMoonsterAnnotation;
	private FenralinButton actionButton;
	private FenralinButton spinButton;
	private tk2dTextMesh spinPriceLabel;
	private List<CollectiblePowerup> randomCollectiblePowers;
	private bool isTouchedDown = false;	
	private bool isShuffleAnimationPlaying = false;
	private AudioSource inGameMusic;	
	private int spinAgainPrice;

	public virtual void Awake () {
		zoomAndPan = (ZoomAndPan)FindObjectOfType(typeof(ZoomAndPan));
		EventManager.subscribe("showOverlay", show, this);
		EventManager.subscribe("hideOverlay", hide, this);
	}

	public virtual IEnumerator Start () {
		config = (Config)FindObjectOfType(typeof(Config));
		moonsterLabels = (MoonsterLabel[])FindObjectsOfType(typeof(MoonsterLabel));		
		playerHuds = (PlayerHud[])FindObjectsOfType(typeof(PlayerHud));
		// Only the tutorial branch wires annotation callbacks; the UI lookups and button setup
		// below run only outside the tutorial, so tutorialLogic is null in normal play and
		// actionButton and spinButton are null in the tutorial.
		if(config.tutorial) {
			//We need the tutorial logic so we can cancel animations
			tutorialLogic = (TutorialLogic)FindObjectOfType(typeof(TutorialLogic));
			//And the pull bar to know how many times I can pull
			currentMoonsterPullBar = (PullBar)tutorialLogic.activeMoonster.transform.parent.GetComponentInChildren(typeof(PullBar));
			//In tutorial mode, annotations and coach are tied together, use callbacks
			EventManager.subscribe("showCoachSign", showAnnotations, this);
			EventManager.subscribe("hideCoachSign", hideAnnotations, this); //Bound to "dismiss" event fired by coach itself.
		} else {
			//Music handling
			if(overviewMusic) {
				inGameMusic = (AudioSource)Camera.mainCamera.GetComponent(typeof(AudioSource));
				inGameMusic.clip = overviewMusic;
				inGameMusic.Play();
			}
			//Start fetching UI elements
			spinAgainPrice = config.economySettings["spinAgainPrice"].AsInt;
			actionButton = (FenralinButton)GameObject.Find("ActionButton").GetComponent(typeof(FenralinButton));
			spinButton = (FenralinButton)GameObject.Find("SpinAgainButton").GetComponent(typeof(FenralinButton));
			spinPriceLabel = (tk2dTextMesh)spinButton.transform.Find("ButtonGraphic/ButtonPriceLabel").GetComponent(typeof(tk2dTextMesh));
			// The config.tutorial check is never true here because this branch only runs outside
			// the tutorial; pass-and-play alone decides the "FREE" label.
			if(config.passAndPlay || config.tutorial) { //No purchases here
				spinPriceLabel.text = "FREE";
			} else {
				spinPriceLabel.text = spinAgainPrice.ToString();
			}
			actionButton.eventName = "shufflePowers";
			actionButton.buttonText = "POWER UP!";
			// With no collectibles this turn there is nothing to shuffle, so the first press skips
			// straight to "powerupSelectedDone", which also hides the overview.
			if(CollectiblePowerup.getNumberOfCollectiblesPerTurn() < 1) {
				actionButton.eventName = "powerupSelectedDone";
				actionButton.buttonText = "PLAY";
			}
			//Events
			yield return null;
			spinButton.eventName = "spinAgain";
			actionButton.gameObject.SetActive(false);
			spinButton.gameObject.SetActive(false);
			
			EventManager.subscribe("powerupSelectedDone", hide, this);
			EventManager.subscribe("shufflePowers", onShufflePowers, this);
			EventManager.subscribe("completeShuffleSequence", onCompleteShuffleSequence, this);
			
			EventManager.subscribe("spinAgain", onSpinAgain, this);
			EventManager.subscribe("skipAnimation", onSkipAnimation, this);
		}
	}
	
	public virtual void Update() {
		// Touch skipping only exists outside the tutorial, where the shuffle sequence can run.
		if(!config.tutorial) {
			//Handles touch on screen for skipping reshuffle sequence
			if(Input.GetMouseButtonDown(0)) {
				isTouchedDown = true;
			} else if(Input.GetMouseButtonUp(0)) {
				// A skip fires only for a full tap: the press must have started while this
				// component saw it, and the shuffle must still be playing when it is released.
				if(isTouchedDown && isShuffleAnimationPlaying) {
					EventManager.trigger("skipAnimation");
				}
				isTouchedDown = false;
			}
		}
	}
	
	/// <summary>
	/// Show the overview layer and initialize all values
	/// </summary>
	public virtual void show() {
		GameObject playground = GameObject.Find("Playground");
		float yValue;
		// The isShowing guard makes repeated "showOverlay" events harmless; the zoom, camera move
		// and button hookup happen once per showing.
		if(!isShowing) {
			config.overviewActive = true;
			isShowing = true;
			zoomAndPan.cameraComponent.ZoomFactor = overviewZoom;
			//Set the camera x to the overview X position.
			zoomAndPan.cameraComponent.transform.position = new Vector3(cameraPosition.x, zoomAndPan.cameraComponent.transform.position.y, zoomAndPan.cameraComponent.transform.position.z);
			// A playground rotated by any positive z angle moves the camera 350 units below
			// cameraPosition.y, so the offset points at the finish line. For example,
			// cameraPosition.y = 1000 gives yValue = 650.
			if(playground.transform.rotation.eulerAngles.z > 0) {
				yValue = cameraPosition.y - 350;
			} else {
				yValue = cameraPosition.y;
			}
			//Sets the camera y to the overview y position, this is different because the offset is towards the finish line, instead of always towards center.
			zoomAndPan.cameraComponent.transform.position = new Vector3(zoomAndPan.cameraComponent.transform.position.x, yValue, zoomAndPan.cameraComponent.transform.position.z);
			if(!config.tutorial) {
				((HudManager)FindObjectOfType(typeof(HudManager))).setHudDisplayed(false);
				// While a coach is present, the buttons wait for "coachDone" so they don't cover
				// it. The subscription is added on every show, so repeated shows can stack
				// handlers.
				if(FindObjectOfType(typeof(MoonsterCoach))) {
					EventManager.subscribe("coachDone", enableButtons, this);
				}else {
					enableButtons();
				}
			}
		}
	}
	
	/// <summary>
	/// Hides the overview and re shows all fo the labes.
	/// </summary>
	public virtual void hide() {
		// Only undoes a visible overview. Buttons are hidden only outside the tutorial because
		// they are never fetched in it.
		if(isShowing) {
			config.overviewActive = false;
			isShowing = false;
			((HudManager)FindObjectOfType(typeof(HudManager))).setHudDisplayed(true);
			foreach(PullBar pullBar in (PullBar[])FindObjectsOfType(typeof(PullBar))) {
				pullBar.updateVisiblity();
			}
			if(!config.tutorial) {
				actionButton.gameObject.SetActive(false);
				spinButton.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Shows the tutorial's annotation. Called as a callback from coaching, before showing the coach's annotation.
	/// </summary>
	/// <param name='signType'>
	/// Sign type.
	/// </param>
	public virtual void showAnnotations(CoachSignTypes signType) {
		// Only the Overview sign type adds the two loony annotations; other coach signs leave them
		// alone.
		if(signType == CoachSignTypes.Overview) {
			Moonster playerMoonster = tutorialLogic.activeMoonster;
			Moonster enemyMoonster = tutorialLogic.activeMoonster.opponent;
			playerMoonsterAnnotation = AnnotationManager.getAnnotation(playerMoonster.gameObject, playerMoonster.transform.parent, AnnotationTypes.Loony);
			rivalMoonsterAnnotation = AnnotationManager.getAnnotation(enemyMoonster.gameObject, enemyMoonster.transform.parent, AnnotationTypes.Loony);
			//Hack to ensure that the right annotation is shown
			playerMoonsterAnnotation.show("YOUR LOONY", false, playerMoonster.appearance.primaryBodyColor, false);//Left
			rivalMoonsterAnnotation.show("RIVAL LOONY", true, enemyMoonster.appearance.primaryBodyColor, false); //Right 
		}
	}
	
	/// <summary>
	/// Hides the tutorial's annotations. Called as a callback from coaching code right as the coach is dismissed.
	/// </summary>
	public virtual void hideAnnotations() {
		// Checks the player annotation only and assumes the rival one was created with it in
		// showAnnotations. Nothing is torn down if the overview is already hidden.
		if(playerMoonsterAnnotation && isShowing) {
			playerMoonsterAnnotation.hide();
			Destroy(playerMoonsterAnnotation.gameObject);
			playerMoonsterAnnotation = null;
			
			rivalMoonsterAnnotation.hide();
			Destroy(rivalMoonsterAnnotation.gameObject);
			rivalMoonsterAnnotation = null;
		}
	}
	
	/// <summary>
	/// Things to do when player picks "power up" to start powerup sequence.
	/// </summary>
	public virtual void onShufflePowers() {
		//Hide the all but skip buttons.
		actionButton.gameObject.SetActive(false);
		// Refetched on every shuffle so a re-spin animates the current active set.
		randomCollectiblePowers = CollectiblePowerup.getActiveRandomInstances();
		// A sequence still waiting from an earlier shuffle is stopped, so only this one plays.
		StopCoroutine("startShuffleSequence");
		StartCoroutine("startShuffleSequence");
	}
	
	/// <summary>
	/// Starts the shuffle sequence.
	/// </summary>
	public virtual IEnumerator startShuffleSequence() {
		// index picks raffleSounds[index], so raffleSounds needs at least as many clips as there
		// are active random powerups.
		int index = 0;
		isShuffleAnimationPlaying = true;
		foreach(CollectiblePowerup power in randomCollectiblePowers) {
			// Clearing isShuffleAnimationPlaying (by a skip or completion) stops further clips and
			// animations. The loop still runs to its end, just without acting.
			if(isShuffleAnimationPlaying) {
				// Only the last powerup gets true for visualyShufflePowers.
				if(index >= randomCollectiblePowers.Count - 1) {
					StartCoroutine_Auto(power.visualyShufflePowers(true));
				} else {
					StartCoroutine_Auto(power.visualyShufflePowers(false));
				}
				AudioSource.PlayClipAtPoint(raffleSounds[index], Camera.mainCamera.transform.position);
				// Each clip waits out that powerup's shuffle plus a 0.25 s gap. Three powerups at
				// 1 s each take 3 x 1.25 = 3.75 s.
				yield return new WaitForSeconds(power.shuffleDruation + 0.25f); //Add delay between sound clips too.
				index++;
			}
		}
	}
	
	/// <summary>
	/// Things to execute when the shuffle sequence is really (logically, not visually) done
	/// </summary>
	public virtual void onCompleteShuffleSequence() {
		//Run this once, to restore the state of the UI
		//Show the next step buttons, but with different looks and functionality
		isShuffleAnimationPlaying = false;
		// After a shuffle the action button turns into PLAY, so a second press ends the overview
		// instead of shuffling again.
		actionButton.buttonText = "PLAY";
		actionButton.eventName = "powerupSelectedDone";
		actionButton.gameObject.SetActive(true);
		//Show the spin again button (only when applicable)
		if(ContentManager.isSpinAgainActive()) {
			spinButton.gameObject.SetActive(true);
		}
		
	}
	
	/// <summary>
	/// Things to do when the user presses the spin again button 
	/// </summary>
	public virtual void onSpinAgain() {
		int spinCost;
		// Pass-and-play is charged 0 here, which keeps it in line with the "FREE" label set in
		// Start.
		if(config.passAndPlay || config.tutorial) { //No purchases here
			spinCost = 0;
		} else {
			spinCost = spinAgainPrice;
		}
		CurrencyManager.pay(spinCost, "spinAgain", delegate(object success) {
			// The button is hidden and the reshuffle runs only after payment is confirmed. On
			// failure the spin button stays available.
			if((bool)success) {
				spinButton.gameObject.SetActive(false);
				//We're not done with the sequence, continue with the same objects, but visually shuffle them.
				CollectiblePowerup.reshuffle();
				onShufflePowers();
			}
		});
	}
	
	/// <summary>
	/// Things to do when the skip animation event is picked up.
	/// </summary>
	public virtual void onSkipAnimation() {
		// Skips outside a running shuffle are ignored, so completion runs once per shuffle.
		if(isShuffleAnimationPlaying) {
			onCompleteShuffleSequence();
		}
	}

	/// <summary>
	/// Enables the buttons, if they should exist in the first place. Useful if a coach is shown and hidden on the overview.
	/// </summary>
	public virtual void enableButtons() {
		// The coach can finish after the overview is hidden; then the button stays hidden.
		if(config.overviewActive) {
			actionButton.gameObject.SetActive(true);	
		}
	}	
}
