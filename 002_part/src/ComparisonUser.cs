using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using System;
using Boo.Lang;

[System.Serializable]
public class ComparisonUser : MonoBehaviour
{
	//editorvariables
	
    public int playerNumber = -1;

    public bool leader;
    
	public float animationTime = 0.1f;
	
    public int currentScore;
	public AudioClip scoreSound;
    public AudioClip dropScoreSound;
	
    //used to flag the element that represents the logged in player.  this is used by ReplayManager to pre-assign
    //the logged in users player number to this first comparison user
    public bool reservedForLoggedInPlayer;
	
	public MoonsterAppearance moonsterAppearance;
	 
    public tk2dTextMesh nameLabel;
	
	public GameObject crown;
	
    public tk2dBaseSprite rays;
	
    public tk2dTextMesh scoreLabel;
	
	public GameObject lightObject;
	
    public AudioClip stashingEndSound;
	
	public tk2dBaseSprite userBackground;
	
	public tk2dBaseSprite gemBar;
	
	//instancevairables
	
	private tk2dBaseSprite bar;
	
	private Config config;
	
	private ReplayManager replayManager;
	
	private tk2dSlicedSprite filler;
	
	private GameObject leaderBadge;
	
	private bool animate = false;
	
	public tk2dBaseSprite placeHolder;
	
	private Vector2 orignalFillerDimensions;
	
	private Annotation annotation;
	
	//tween variables
	
	private int targetScore = 0;
	
	private Vector3 targetDimensions;
	
	private Tweener activeFillerAnimation;
	
	private Tweener activeScoreAnimation;
	
	private float barHeight;
       	
	private float scoreOriginalPositionY;
	
	private tk2dTextMesh userLevelLabel;
	
	private tk2dBaseSprite star;
	private tk2dBaseSprite starBackground;
	
	private BoxCollider fillerCollider;
	
	//methods
	public IEnumerator init()
	{
		// -1 means no player is assigned, so colors are left as they are.
		if (playerNumber != -1)
            color();

        UserData userData = null;
        float waitTime = 0.0f;

        // Waits frame by frame until a player with a name appears; after 15 seconds it gives up
        // and leaves the labels unchanged.
        while (userData == null || userData.firstName == string.Empty)
        {
            yield return null;
            waitTime+=Time.deltaTime;

            if (waitTime > 15)
            {
                Debug.LogError("Timed out while waiting for userData or user name");
                yield break;
            }

            userData = replayManager.getUserDataByPlayerNumber(playerNumber);
        }
		nameLabel.text = userData.firstName.ToUpper();
		nameLabel.Commit();
		
		userLevelLabel.text = replayManager.getCurrentLevelByPlayerNumber(playerNumber).ToString();
		userLevelLabel.Commit();
	}
	
	//used by game manager to reset interface elements
	public void uninit()
	{
		var gemBarFront = ((tk2dBaseSprite)gemBar.transform.Find("GemBarFront").GetComponent(typeof(tk2dBaseSprite)));
		
		nameLabel.text = string.Empty;
		nameLabel.Commit();
		
		nameLabel.color = Color.white;
		moonsterAppearance.setAsEgg();

		userBackground.color = Color.white;
		
		foreach (Component child in userBackground.transform.GetComponentsInChildren(typeof(tk2dSprite)))
			if (child.gameObject.name.EndsWith("(Clone)")){
                		Destroy(child.gameObject);
			}
		
		// Non-animated reset also sets the label, filler, leader badge and star for a score of
		// zero.
		leader = false;
		updateScore(0, false);
		scoreLabel.color = Color.white;
    //position the score label to it's original Y position.  prior to animation confetti moves the score label on Y axis
    Vector3 scoreLabelPosition = scoreLabel.transform.localPosition;
    scoreLabelPosition.y = scoreOriginalPositionY;
    scoreLabel.transform.localPosition = scoreLabelPosition;
		
		userLevelLabel.text = string.Empty;
		userLevelLabel.Commit();
		
		gemBar.color = Color.white;
		
		gemBarFront.color = Color.white;
		// The filler height is zeroed directly after updateScore, which may have set it from a
		// zero score.
		Vector3 fillerSize = filler.visibleSize;
		fillerSize.y = 0;
		filler.visibleSize = fillerSize;
	}
	
	public void Start()
	{
		gemBar = (tk2dBaseSprite)transform.Find("NewBar").GetComponent(typeof(tk2dBaseSprite));
		config = (Config)FindObjectOfType(typeof(Config));
		
		
		
		//if there is no config we should be on the load scene, get out
		if (!config) return;
		
		replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));	
		
		bar = (tk2dBaseSprite)gemBar.transform.Find("GemFillerBack").GetComponent(typeof(tk2dBaseSprite));
		
		filler = (tk2dSlicedSprite)bar.transform.Find("GemFillerFront").GetComponent(typeof(tk2dSlicedSprite));
		fillerCollider = (BoxCollider)filler.GetComponent(typeof(BoxCollider));
		
		moonsterAppearance = (MoonsterAppearance)transform.Find("UIMoonster").GetComponent(typeof(MoonsterAppearance));
		
		scoreLabel = (tk2dTextMesh)transform.Find("Score").GetComponent(typeof(tk2dTextMesh));

    //store the Y position of the score label.  the confetti will move the score label's Y position.  we need to ret it back in uninit
    scoreOriginalPositionY = scoreLabel.transform.localPosition.y;
		
		nameLabel = (tk2dTextMesh)transform.Find("Name").GetComponent(typeof(tk2dTextMesh));
		
		//userbackground
		userBackground = (tk2dBaseSprite)transform.Find("UserBackground").GetComponent(typeof(tk2dBaseSprite));
		
		placeHolder = (tk2dBaseSprite)userBackground.transform.Find("PlaceHolder").GetComponent(typeof(tk2dBaseSprite));	
		
		//leader
		leaderBadge = transform.FindChild("LeaderBadge").gameObject;
		
		crown = transform.FindChild("Crown").gameObject;
		
		lightObject = transform.FindChild("Light").gameObject;
		
		userLevelLabel = (tk2dTextMesh)userBackground.transform.Find("UserLevelBackground/UserLevelLabel").GetComponent(typeof(tk2dTextMesh));
		
		lightObject.renderer.enabled = false;
		crown.renderer.enabled = false;
		
		
		rays = (tk2dBaseSprite)leaderBadge.GetComponent(typeof(tk2dBaseSprite));
		
		starBackground = (tk2dBaseSprite)gemBar.transform.Find("StarBackground").GetComponent(typeof(tk2dBaseSprite));
		
		star = (tk2dBaseSprite)starBackground.transform.Find("Star").GetComponent(typeof(tk2dBaseSprite));

		orignalFillerDimensions = filler.dimensions;
		
		//if this is in tutorial mode then obviously there will be no replay data.  we can still do this for the player comparison user
		if (config.tutorial || (replayManager.participantsListJson != null && replayManager.participantsListJson.Count > 0))
			StartCoroutine(init());
		
		if (config.tutorial && reservedForLoggedInPlayer)
		{
			annotation = AnnotationManager.getAnnotation(gameObject, gameObject.transform, AnnotationTypes.Tank);
			EventManager.subscribe("showCoachSign", new ActionCallable(new Action<CoachSignTypes>(showAnnotation)), this);
		}
		
		if (config.tutorial)
			userLevelLabel.transform.parent.gameObject.SetActive(false);
		
		EventManager.subscribe("skipAnimation", new ActionCallable(new Action(skipAnimation)), this);
		EventManager.subscribe("showingFinishLineBanner", new ActionCallable(new Action<int>(animateFinishLineStar)), this);
		EventManager.subscribe("showFinishLineMissedBanner", new ActionCallable(new Action<int>(onFinishLineMissed)), this);
	}
	
	//keeps the score label in step with the running score animation and sizes the filler collider to the filler
	public void Update()
	{
		if (!config) return;
		
		if (animate)
		{
			scoreLabel.text = currentScore.ToString();
			scoreLabel.Commit();
		}
		
		var colliderSize = fillerCollider.size;
		// The collider is doubled relative to the visible height each frame so it follows the
		// growing filler.
		colliderSize.y = filler.visibleSize.y * 2;
		fillerCollider.size = colliderSize;
	}
	
	public void color()
	{		
		var gemBarFront = ((tk2dBaseSprite)gemBar.transform.Find("GemBarFront").GetComponent(typeof(tk2dBaseSprite)));
		
		CustomizationLogic.getAppearanceByPlayerNumber(playerNumber, new ActionCallable(new Action<SimpleJSON.JSONNode>((appearance)=>{

			//sets the users primary color on the comparison user background under the gem bar
			moonsterAppearance.load(appearance);
			
			var primaryColor = (Color)moonsterAppearance.primaryBodyColor;
			var secondaryColor = (Color)moonsterAppearance.secondaryBodyColor;
			
            //set the score label color
            scoreLabel.color = secondaryColor;
            scoreLabel.Commit();
			
            //set the name label color
            nameLabel.color = secondaryColor;
            nameLabel.Commit();
			
			userBackground.color = primaryColor;
			
			rays.color = primaryColor;
			
			gemBar.color = secondaryColor;
			
			gemBarFront.color = primaryColor;
		})), 
        this);
	}
	
	//This is used in two different ways.  the one is when a single participant stashes or drops the bomb there is an animation like a progress bar and they
	//way this works is we will animate the filler height from its current level to its desired level.  The other way this is used is when you join an already 
	//in progress channel we just need to set the score NOT animate.  in tah scenario don't animate anything and ignore the stash sound.  
	public void updateScore(int targetScore, bool animate)
	{
		updateScore(targetScore, animate, new ActionCallable(new Action(()=>{})));
	}
	
	public void updateScore(int targetScore, bool animate, ICallable onDone)
	{
		float animationDuration;

		var isStash = false;
		
		barHeight = bar.visibleSize.y;  
		
		// Maps the score onto bar height: with a bar of 200, threshold 50 and score 25, the filler
		// gets 100 before scaling. Integer division drops the fraction.
		var fillerHeight = (int)((targetScore * barHeight) / config.winThreshold);  
		
		var barDimensions = filler.visibleSize;
		
		// Divided by the parent's scale so the filler matches the bar in the parent's space.
		barDimensions.y = fillerHeight /transform.parent.localScale.y;

		if (animate)
		{
			//defer value assingments until the aniamtion completes
			this.targetScore = targetScore;
			
			targetDimensions = barDimensions;
			
			
			//if the target score is higher than the current score then this is a stash
			if (this.targetScore > currentScore)
			{
				isStash = true;	//flag this for when the tween is completed to update the leader status for the comparison users
				
				//plays a single beep sound for the primary logged in user.  this is not played for the other username background
				if (reservedForLoggedInPlayer)
                	AudioSource.PlayClipAtPoint(scoreSound, Camera.mainCamera.transform.position);
				
				//if stash, set the face right for primary user and front for the other user
				moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_right);
				
				if (getOtherComparisonUser())
					getOtherComparisonUser().moonsterAppearance.updateFace(MoonsterFaceStates.face_worried_front);
			}
			else
			{
				isStash = false;
				
				//plays a single beep sound for the primary logged in user.  this is not played for the other username background
				if (reservedForLoggedInPlayer)
                	AudioSource.PlayClipAtPoint(dropScoreSound, Camera.mainCamera.transform.position);
				
				//if drop, set face crying for primary user and face happy front for the other user
				moonsterAppearance.updateFace(MoonsterFaceStates.face_crying_front);
				
				if (getOtherComparisonUser())
					getOtherComparisonUser().moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_front);
			}
			
            animationDuration = 1.5f;
			
			//Other score animations
			activeFillerAnimation = HOTween.To(filler, animationDuration, new TweenParms()
								 .Prop("visibleSize", targetDimensions)
								 .OnUpdate((TweenEvent data) =>
								 {
								 	// Stops the filler once it grows past the bar; the score tween
								 	// still runs to its end.
								 	if (filler.visibleSize.y > barHeight)
								 		data.tween.Kill();
								 }));   
							   
			// Tweening currentScore lets Update show counting numbers while animate is true.
			activeScoreAnimation = HOTween.To(this, animationDuration, new TweenParms()
										.Prop("currentScore", this.targetScore)
										.OnComplete(onSetScoreComplete, this.targetScore, onDone, isStash));
			this.animate = true;
		}
        else 
        {
			scoreLabel.text = targetScore.ToString();
			scoreLabel.Commit();
			
			//correct a rounding error that sometimes makes the bar 1 pixel short
			//more times than not filler is set to the size of the bar.  bar may < then filler after this so it needs to be corrected
			barDimensions.y = Mathf.Min(barDimensions.y, barHeight);
			
			filler.visibleSize = barDimensions;

			currentScore = targetScore;
			
			updateLeaderIndication();
			
			
			//check to see if the current score is higher than the finish line. if it is then show the green star.  this can happen when the comparison user is initialized
			if (currentScore >= config.winThreshold)
				star.SetSprite("finishLineEnable");
			else
				star.SetSprite("finishLineDisable");
		}
	}

	public void setLeader(bool value)
	{
		leader = value;
		updateLeaderIndication();			 
	}

	public void updateLeaderIndication()
	{	
		// A leader with zero points shows no badge.
		if (leader && currentScore >0)
		{
			leaderBadge.SetActive(true);
			moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_front);
			var compareUser = getOtherComparisonUser();
			if (compareUser)
				getOtherComparisonUser().moonsterAppearance.updateFace(MoonsterFaceStates.face_crying_front);
		}
		else
		{
			leaderBadge.SetActive(false);
		}
	}

	public void onSetScoreComplete(TweenEvent e)
	{
		var nextScore = 0;
		var onDone = default(ICallable);
		var isStashForThisUser = false;
		
		//this sound gets player when this user does a stash or when the comparison user did a stash.  this is not dependent
		//on the winner and is only played when the loser gets a drop
		AudioSource.PlayClipAtPoint(stashingEndSound, Camera.mainCamera.transform.position);
		
		if (e.parms != null)
		{
			// The cast order must match the OnComplete arguments set in updateScore.
			nextScore = (int)(e.parms[0]);
			onDone = e.parms[1] as ICallable;
			isStashForThisUser = (bool)e.parms[2];
		}
		
		// With no parms the score falls to zero.
		currentScore = nextScore;
				
		//set the tween key back to false and reset the dimensions back to 0 if the score is 0 (removed from results list)
		animate = false;
		
		//if there was a stash for this user refresh the leader indication for all users
		if (isStashForThisUser)
		{
			// Every panel under the same parent refreshes, since a stash can change who leads.
			foreach (Component child in transform.parent.GetComponentsInChildren(typeof(ComparisonUser)))
				((ComparisonUser)child).updateLeaderIndication();
		}
		
		//check to see if the current score is higher than the finish line
		if (currentScore >= config.winThreshold)
			star.SetSprite("finishLineEnable");	
		else
			star.SetSprite("finishLineDisable");	
		
		// onDone is null here if parms are missing, which throws.
		onDone.Call(new object[0]);
	}
	
	//gets the other comparison user, right now only works for 2 users.  not build for more than two users
	public ComparisonUser getOtherComparisonUser()
	{
		var other = default(ComparisonUser);
		
		// Returns the first panel whose reserved flag differs, so with more than two panels the
		// choice is arbitrary; null if none.
		foreach (ComparisonUser user in FindObjectsOfType(typeof(ComparisonUser)))
			if (user.reservedForLoggedInPlayer != reservedForLoggedInPlayer)
			{
				other = user;
				break;
			}
		return other;
	}
	
	public void showAnnotation(CoachSignTypes signType)
	{
		var message = "FILL TANK TO WIN";
		
		if (signType == CoachSignTypes.Tank && !annotation.isShowing)
			annotation.show(message, true, (Color)moonsterAppearance.primaryBodyColor, true);
	}
	
	//event handler for skip animation event.  main thing this manages is to update the score label and the animated bar based on the score when the skip event is fired
	public void skipAnimation()
	{
        // Tutorial animations cannot be skipped.
        if (animate && !config.tutorial)
		{
			// Completing the score tween fires onSetScoreComplete, so its sound, leader update and
			// callback run as well as the one below.
			activeFillerAnimation.Complete();
			
			activeScoreAnimation.Complete();
			
			AudioSource.PlayClipAtPoint(stashingEndSound, Camera.mainCamera.transform.position);
			
			scoreLabel.text = targetScore.ToString();
			scoreLabel.Commit();
			
			//correct a rounding error that sometimes makes the bar 1 pixel short
			//more times than not filler is set to the size of the bar.  bar may < then filler after this so it needs to be corrected
			var targetHeight = Mathf.Min(this.targetDimensions.y, barHeight);
			
			var fillerDimensions = filler.visibleSize;
			
			fillerDimensions.y = targetHeight;
			
			filler.visibleSize = fillerDimensions;
			
			currentScore = targetScore;
			
			animate = false;
		}
	}
	
	//Similar to skip animation event.  this converts the star to a filled star, bu only when the required stash value was met
	public void animateFinishLineStar(int stasherPlayerNumber)
	{
		// Sizes are saved before growing so the shrink can return to them.
		var starSize = star.visibleSize;
		var starBackgroundSize = starBackground.visibleSize;
		
		//this star animation only is for the stasher
		if (playerNumber != stasherPlayerNumber)
			return;
		
		
		star.SetSprite("finishLineCrossed");
		moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_front);
		if (getOtherComparisonUser())
			getOtherComparisonUser().moonsterAppearance.updateFace(MoonsterFaceStates.face_crying_front);
		
		//sets up the star background to the anim in colors of this app users.  this isn't ideal.  but sometimes necessary.  the other option is to show the 
		//anim in colors of the user that got the star and recalculate animation in colors after player returns to menu
		starBackground.color = (Color)moonsterAppearance.primaryBodyColor;
		
		//move the star up, set the background behind the star but in front of the meter
		var newZ = star.transform.position.z - 1;
		var newPosition = star.transform.position;
		newPosition.z = newZ;
		star.transform.position = newPosition;
		
		//grow the star and background size.
		HOTween.To(star, 1, new TweenParms().Prop ("visibleSize",
			new Vector3(1.0f, 1.0f, 1.0f)));
		
		//then shrink both back to their original size and hide the background
		HOTween.To(starBackground, 1, new TweenParms().Prop ("visibleSize",
			new Vector3(1.8f, 1.8f, 1.0f))
			.OnComplete(()=>{
			HOTween.To(star, 0.5f, new TweenParms().Prop ("visibleSize",
			starSize));
			
			HOTween.To(starBackground, 0.5f, new TweenParms().Prop ("visibleSize",
			starBackgroundSize).
			OnComplete(()=>{
				var backgroundColor = starBackground.color;
				// The background is hidden with alpha rather than deactivated, so it stays in
				// place.
				backgroundColor.a = 0;
				starBackground.color = backgroundColor;
			}));
			}));
	}
	
	public void onFinishLineMissed(int stasherPlayerNumber)
	{
		//this star animation only is for the stasher
		if (playerNumber != stasherPlayerNumber)
			return;
		
		moonsterAppearance.updateFace(MoonsterFaceStates.face_crying_front);
		if (getOtherComparisonUser())
			getOtherComparisonUser().moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_front);
	}
}
