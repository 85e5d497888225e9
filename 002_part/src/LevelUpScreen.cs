/*
 * Drives the level-up and progress screen. Start finds scene objects by name or type, creates
 * Config and ReplayManager from Resources if they are absent, sizes the header and subscribes to
 * events. When config.levelupPending is set it plays the level-up sequence; otherwise it shows the
 * content panel directly. The sequence rolls the moonster, animates the next-level icon, then
 * after a banner delay reveals ContentExposurePanel, which reads and sets this class's level-up
 * flags. The action button and hardware back both lead to onLevelUpDoneButtonClick, which during a
 * level-up chooses between the tutorial's next scene and the ad decision, and otherwise calls
 * goBack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Holoville.HOTween;

[System.Serializable]
public class LevelUpScreen : MonoBehaviour {
	public AudioClip startSound;
	public AudioClip endSound;
	/// <summary>
	/// Hidden in Start and shown again only by enableButtons.
	/// </summary>
	public FenralinButton actionButton = null;
	public bool isLevelingUp = false;
	public bool goingToAutoUnlock = false;
	public bool autoUnlockCompleted = false;
	public GameObject spinner;
	
	private Config config;
	private ReplayManager replayManager;
	private UserProfileBar userProfileBar;
	private tk2dBaseSprite header = null;
	private BackButton backButton = null;
	private MoonsterAppearance moonster = null;
	private MessageBanner messageBanner;
	private GameObject rays;
	private GameObject lastLevelIcon;
	private tk2dTextMesh lastLevelLabel;
	private GameObject nextLevelIcon;
	private tk2dTextMesh nextLevelLabel;
	/// <summary>
	/// Latch so the next-level reveal runs once, even though the move tween's OnUpdate fires every
	/// frame.
	/// </summary>
	private bool nextLevelAnimated = false;
	private tk2dTextMesh headerText;
	private ContentExposurePanel contentExposurePanel = null;

	public virtual void Start(){
		AnalyticsWrapper.sendEvent("LevelUp:enter", (JSON.Parse("{\"sendToMixpanel\": true}")).AsObject);
		//Get componets
		header = GameObject.Find("Header").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		backButton = GameObject.FindObjectOfType(typeof(BackButton)) as BackButton;
		userProfileBar = GameObject.FindObjectOfType(typeof(UserProfileBar)) as UserProfileBar;
		moonster = GameObject.FindObjectOfType(typeof(MoonsterAppearance)) as MoonsterAppearance;
		actionButton = GameObject.Find("NextButton").GetComponent(typeof(FenralinButton)) as FenralinButton;
		spinner = GameObject.Find("Spinner").gameObject;
		messageBanner = GameObject.FindObjectOfType(typeof(MessageBanner)) as MessageBanner;
		rays = GameObject.Find("Rays");
		lastLevelIcon = GameObject.Find("LastLevelIcon");
		lastLevelLabel = GameObject.Find("LastLevelLabel").GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh;
		nextLevelIcon = GameObject.Find("NextLevelIcon");
		nextLevelLabel = GameObject.Find("NextLevelLabel").GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh;
		headerText = GameObject.Find("HeaderText").GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh;
		contentExposurePanel = GameObject.FindObjectOfType(typeof(ContentExposurePanel)) as ContentExposurePanel;
		config = GameObject.FindObjectOfType(typeof(Config)) as Config;
		if(config == null)
			config = ((Instantiate(Resources.Load("Config")) as GameObject).GetComponent(typeof(Config))) as Config;

		// Config must be found or created first, because tutorialSetup and the level-up check both
		// read it.
		if(config.tutorial)
			tutorialSetup();

		actionButton.gameObject.SetActive(false);
		replayManager = GameObject.FindObjectOfType(typeof(ReplayManager)) as ReplayManager;
		if(replayManager == null)
			replayManager = ((Instantiate(Resources.Load("GameHistory")) as GameObject).GetComponent(typeof(ReplayManager))) as ReplayManager;
		//Set the size of the screen header to match the resolution in aspect fit mode regardless of device
		setHeaderSize();
		EventManager.subscribe ("levelUpDoneButtonClick",onLevelUpDoneButtonClick,this);
		// The back button is re-enabled only once the suggestion animation reports it is done.
		EventManager.subscribe ("suggestionAnimationDone",delegate() {backButton.setEnabled(true);},this);
		EventManager.subscribe ("comparisonAd",onComparisonAd,this);
		
		if(config.levelupPending)
		{
			isLevelingUp = true;
			startLevelupSequence();
			// The panel stays hidden until hideMessageBanner calls showContentExposureUI.
			contentExposurePanel.gameObject.SetActive(false);
			if(ContentManager.hasItemToUnlock())
				goingToAutoUnlock = true;
		}
		else
		{
			showContentExposureUI();
		}
	}
	
	public virtual void setActionButtonText(string text){
		tk2dTextMesh label = actionButton.GetComponentInChildren(typeof(tk2dTextMesh)) as tk2dTextMesh;
		label.text = text;
		// Commit is needed for tk2d to rebuild the text mesh with the new text.
		label.Commit();
	}
	
	public virtual void tutorialSetup(){
		backButton.gameObject.SetActive(false);
		setActionButtonText("LET'S ROLL");
	}
	
	public virtual void Update(){
	}
	
	public virtual void startLevelupSequence(){
		// Cleared first so a later load of this screen does not replay the sequence.
		config.levelupPending = false;
		// The appearance is applied in a callback, so the face may update after the tween below
		// has started.
		if(moonster)
			CustomizationLogic.getActiveMoonsterAppearance( delegate (JSONNode appearance) { moonster.load(appearance); moonster.updateFace(MoonsterFaceStates.face_normal_front); }, this);		headerText.text = "LEVEL UP";
		headerText.Commit();
		AudioSource.PlayClipAtPoint(startSound, Camera.mainCamera.transform.position);
		// The rays make four full turns over 30 seconds.
		HOTween.To(rays.transform, 30, new TweenParms().Prop("localEulerAngles", new Vector3(0,0, 360*4)));
		// For example, at level 5 the labels read "4" and "5".
		lastLevelLabel.text = (XpManager.getCurrentLevel()-1).ToString();
		lastLevelLabel.Commit();
		nextLevelLabel.text = XpManager.getCurrentLevel().ToString();
		nextLevelLabel.Commit();
		spinner.gameObject.SetActive(false);
		moonsterRoll();
	}
	
	/// <summary>
	/// Hides the level-up visuals and reveals the panel. The header text and buttons are set only
	/// outside a level-up; during one, ContentExposurePanel enables the buttons through
	/// enableButtons.
	/// </summary>
	public virtual void showContentExposureUI(){

		if(!isLevelingUp)
		{
			headerText.text = "MY PROGRESS";
			headerText.Commit();
		}


		moonster.gameObject.SetActive(false);
		lastLevelIcon.SetActive(false);
		nextLevelIcon.SetActive(false);
		
		GameObject.Find("Sparks").SetActive(false);
		spinner.gameObject.SetActive(false);
		
		contentExposurePanel.gameObject.SetActive(true);
		
		if(!isLevelingUp)
		{
			enableButtons();
			setActionButtonText("BACK");
		}
	}
	
	public virtual void enableButtons(){
		actionButton.gameObject.SetActive(true);
		backButton.setEnabled(true);
	}
	
	public virtual void onHardBackButton(){
		// Acts only when the web view is not meant to be visible and the back button is enabled.
		if(!(FindObjectOfType(typeof(WebViewObject)) as WebViewObject).shouldBeVisible && backButton.isEnabled)
			onLevelUpDoneButtonClick();
	}
	
	public virtual void setHeaderSize(){
		float extraWidth;
		float extraHeight;
		float nativeWidthToUse;
		float nativeHeightToUse;
		
		float nativeWidth = (Camera.main.GetComponent(typeof(tk2dCamera)) as tk2dCamera).nativeResolutionWidth;
		float nativeHeight = (Camera.main.GetComponent(typeof(tk2dCamera)) as tk2dCamera).nativeResolutionHeight;
		float TargetWidth = (Camera.main.GetComponent(typeof(tk2dCamera)) as tk2dCamera).TargetResolution.x;
		float TargetHeight = (Camera.main.GetComponent(typeof(tk2dCamera)) as tk2dCamera).TargetResolution.y;
		// Tall screens keep the native width. Wider ones grow the header by the extra width: for
		// example, native 640×960 and target 768×1024 give 768 × 960 / 1024 = 720, which adds 80.
		if(TargetHeight/TargetWidth > 1.5f)//if not an iPad
		{
			nativeHeightToUse = TargetHeight*(nativeWidth/TargetWidth);
			extraHeight = nativeHeightToUse-nativeHeight;
			nativeWidthToUse = nativeWidth;
			header.visibleSize = new Vector3(nativeWidthToUse, header.visibleSize.y, header.visibleSize.z);
		}
		else
		{
			nativeWidthToUse = TargetWidth*(nativeHeight/TargetHeight);
			extraWidth = nativeWidthToUse-nativeWidth;
			header.visibleSize = new Vector3(header.visibleSize.x + extraWidth, header.visibleSize.y, header.visibleSize.z);
		}
	}
	
	public virtual void moonsterRoll(){
		Vector3 newPosition = moonster.transform.localPosition;
		
		tk2dBaseSprite nextLevelIconSprite = nextLevelIcon.GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		// The moonster travels left by the header width plus 370 over 3 seconds, while a separate
		// 20-second tween spins it ten turns.
		newPosition.x -= (header.visibleSize.x + 370);
		moonster.updateFace(MoonsterFaceStates.face_happy_front);
		HOTween.To(moonster.transform, 20, new TweenParms().Prop("localEulerAngles", new Vector3(0,0, 360*10)));
		HOTween.To(moonster.transform, 3, new TweenParms().Prop("localPosition", newPosition).OnUpdate(delegate() 
		{
			if(!nextLevelAnimated)
			{
				// With a header width of 640, the reveal fires once local x drops below -270.
				if(moonster.transform.localPosition.x < ((header.visibleSize.x - 370)*-1))
				{
					nextLevelAnimated = true;
					AudioSource.PlayClipAtPoint(endSound, Camera.mainCamera.transform.position);
					HOTween.To(nextLevelIconSprite, 0.5f, new TweenParms().Prop("scale", new Vector3(1,1,1)).Ease(EaseType.Linear));
					HOTween.To(nextLevelLabel, 0.5f, new TweenParms().Prop("scale", new Vector3(1.75f,1.75f,1)).Ease(EaseType.Linear).OnComplete(delegate() {
						// The reward event fires only in the tutorial or when nothing is left to
						// unlock; otherwise the panel's unlock path follows.
						if(config.tutorial || !ContentManager.hasItemToUnlock())
							EventManager.trigger("levelUpReward");
						StartCoroutine(hideMessageBanner());
					}));
				}
			} 
		}));
	}
	
	public virtual IEnumerator hideMessageBanner(){
		// After 1.5 seconds the banner is hidden and the content panel is revealed.
		yield return new WaitForSeconds(1.5f);
		EventManager.trigger ("hideMessageBanner");
		showContentExposureUI();
	}
	
	public virtual void onLevelUpDoneButtonClick(){
		if(isLevelingUp)
		{
			if(config.tutorial)
			{
				config.tutorial = false;
				EventManager.trigger("levelLoadRequest", "FirstFacebookConnect");
			}
			else 
				onComparisonAd();
		}
		else
		{
			goBack();
		}
	}
	
	public virtual void onComparisonAd(){
		Debug.Log("onComparisonAd");
		// A stored rejection of push permission sends the player to RequestPushPermission, and no
		// ad is shown.
		if(PlayerPrefs.HasKey("pushPermissionRejectedApp"))
		{
			Debug.Log("Ask for push permission again instead of showing ad");
			EventManager.trigger("levelLoadRequest", "RequestPushPermission");
		}
		else
		{
			bool showAd;
			string userProfileType = UserProfileManager.getUserProfileType();
			Debug.Log("userProfileType = "+userProfileType);
			
			if(userProfileType == "whale" || userProfileType == "paying")
				showAd = false;
			else if(userProfileType == "new")
			{
				// For "new" players an ad shows only when the accumulated count is a multiple of 4
				// (4, 8, ...). Other profile types besides whale and paying always see one.
				int timesReturnedToSessionList = (int)AnalyticsWrapper.accumulate("timesReturnedToSessionList");
				if(timesReturnedToSessionList%4 == 0)
					showAd = true;
				else
					showAd = false;
			}
			else
				showAd = true;
			

			if(showAd)
			{
				EventManager.trigger("showFullScreenAd");
				spinner.gameObject.SetActive(true);
				StartCoroutine(onComparisonAdCoRoutine());
			}
			else
				returnToSessionList();
			
			
		};
	}
	
	/// <summary>
	/// Polls once per frame while the ad shows; the spinner stays on until returnToSessionList
	/// turns it off.
	/// </summary>
	public virtual IEnumerator onComparisonAdCoRoutine(){
		AdsManager adsManager = GameObject.FindObjectOfType(typeof(AdsManager)) as AdsManager;
		while(adsManager.adShowing)
		{
			
			yield return null;
		}
		returnToSessionList();
	}
	
	public virtual void returnToSessionList(){
		spinner.gameObject.SetActive(false);
		WebViewObject.send("deselectSession");
		EventManager.trigger("sessionDeselection");
	}
	
	public virtual void goBack(){
		spinner.gameObject.SetActive(true);
	
		Debug.Log("FlowManager.lastLoadedScreen = "+FlowManager.lastLoadedScreen);
		Debug.Log("FlowManager.lastScreenPhase = "+FlowManager.lastScreenPhase);
		// The checks run in order, so a name containing both "Comparison" and "Level" loads
		// Comparison.
		if(FlowManager.lastLoadedScreen.Contains("Comparison"))
		{
			EventManager.trigger("levelLoadRequest", "Comparison");
		}
		else if(FlowManager.lastLoadedScreen.Contains("Level"))
		{
			replayManager.loadSelectedLevel();
		}
		else if(FlowManager.lastLoadedScreen.Contains("DailyReward"))
		{
			// A DailyReward screen marked "spinned" returns to the session list instead of
			// reloading DailyReward.
			if(FlowManager.lastLoadedScreen.Contains("spinned"))
				returnToSessionList();
			else
				EventManager.trigger("levelLoadRequest", "DailyReward");
		}
		else
		{
			returnToSessionList();
		}
	}
}
