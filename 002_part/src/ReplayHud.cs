/*
 * Builds the replay header on start. It stretches the shadow sprite and header to the screen's
 * aspect ratio, places the button holder, then anchors itself to the HUD camera's top-left. It
 * then tints and labels the header for the player whose turn is being replayed and loads that
 * player's Facebook picture into the placeholder. ReplayManager's currentPlayerNumber and an
 * object tagged "CurrentPlayer" must exist when Start runs.
 */
using UnityEngine;

[System.Serializable]
public class ReplayHud : MonoBehaviour
{
	private Config config;
	private ReplayManager replayManager;
	private tk2dBaseSprite replayShadowSprite;
	private tk2dCamera hudCamera;
	private tk2dBaseSprite header;
	private tk2dTextMesh playerName;
	private tk2dUIItem skipBtn;
	private tk2dBaseSprite playerImagePlaceholder;
	private FacebookConnector fbConnector;
	private UserData currentUserData;
	private Transform buttonHolder;

	public virtual void Start ()
	{
	  float nativeWidth;
	  float nativeHeight;
	  float targetWidth;
	  float targetHeight;
	  float newHeight;
	  float heightDifference;
	  float calculatedHeight;
	  float newWidth;
	  float widthDifference;
	  Vector3 size;
	  Vector3 holderPosition;
	  
	  gameObject.SetActive(true);
	  
	  config = (Config)GameObject.FindObjectOfType(typeof(Config));
		fbConnector = (FacebookConnector)GameObject.FindObjectOfType(typeof(FacebookConnector));
		hudCamera = (tk2dCamera)GameObject.Find("hudCamera").GetComponent(typeof(tk2dCamera));
		replayShadowSprite = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
		header = (tk2dBaseSprite)transform.Find("Header").GetComponent(typeof(tk2dBaseSprite));
		playerName = (tk2dTextMesh)transform.Find("Header/TextHolder/PlayersName").GetComponent(typeof(tk2dTextMesh));
		skipBtn = (tk2dUIItem)header.transform.Find("ButtonHolder/SkipButton").GetComponent(typeof(tk2dUIItem));
		playerImagePlaceholder = (tk2dBaseSprite)header.transform.Find("PlayerImagePlaceholder").GetComponent(typeof(tk2dBaseSprite));
		buttonHolder = header.transform.Find("ButtonHolder");
		
		nativeWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionWidth;
		nativeHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionHeight;
		targetWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.x;
		targetHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.y;
					
		// Screens taller than 3:2 keep the native width and grow the height to the target ratio:
		// native 640x960 with target 640x1136 gives newHeight 1136*640/640 = 1136, so the shadow
		// becomes 640 by 1136.
		if ((targetHeight / targetWidth) > 1.5f) {
			newHeight = ((targetHeight * nativeWidth) / targetWidth);
			heightDifference = newHeight - nativeHeight;
			calculatedHeight = nativeHeight + heightDifference;
			size = replayShadowSprite.visibleSize;
			size.y = calculatedHeight;
			replayShadowSprite.visibleSize = size;
			size = replayShadowSprite.visibleSize;
			size.x = nativeWidth;
			replayShadowSprite.visibleSize = size;
			size = header.visibleSize;
			size.x = nativeWidth;
			header.visibleSize = size;
			
		} else {
			// Otherwise the native height is kept and the width scales: native 640x960 with target
			// 768x1024 gives newWidth 768*960/1024 = 720, a widthDifference of 80.
			newWidth = ((targetWidth * nativeHeight) / targetHeight);
			widthDifference = newWidth - nativeWidth;
			size = replayShadowSprite.visibleSize;
			size.x = replayShadowSprite.visibleSize.x + widthDifference;
			replayShadowSprite.visibleSize = size;
			size = replayShadowSprite.visibleSize;
			size.y = nativeHeight;
			replayShadowSprite.visibleSize = size;
			size = replayShadowSprite.visibleSize;
			// The final shadow width and the header width are both nativeWidth plus
			// widthDifference, 720 in that example.
			size.x = nativeWidth + widthDifference;
			replayShadowSprite.visibleSize = size;
			size = header.visibleSize;
			size.x = nativeWidth + widthDifference;
			header.visibleSize = size;
		}
		
		holderPosition = buttonHolder.transform.position;
		// The holder is placed at 70 units left of the header's width, in world x, before the HUD
		// is reparented.
		holderPosition.x = header.visibleSize.x - 70;
		buttonHolder.transform.position = holderPosition;
		
		// After reparenting, a zero local position pins the HUD to the camera's "TopLeft" anchor.
		transform.parent = hudCamera.transform.Find("TopLeft").transform;
		transform.localPosition = Vector3.zero;

		replayManager = (ReplayManager)GameObject.FindObjectOfType(typeof(ReplayManager));

		currentUserData = replayManager.getUserDataByPlayerNumber(replayManager.currentPlayerNumber);
		
		setup();
	}

	public virtual void Update ()
	{
	}

	public virtual void setup ()
	{
		// The label is the first name plus "'s turn", uppercased on commit, so "ab" becomes "AB'S
		// TURN".
		string playerNameLabel = currentUserData.firstName + "'s turn";
		GameObject currentMoonster = GameObject.FindGameObjectWithTag("CurrentPlayer");
		Color32 currentMoonsterColor = ((MoonsterAppearance)currentMoonster.GetComponent(typeof(MoonsterAppearance))).primaryBodyColor;
		tk2dBaseSprite highlightBack = (tk2dBaseSprite)header.transform.Find("ButtonHolder/SkipButton/Glow/Inner").GetComponent(typeof(tk2dBaseSprite));
		
		// The header, the image placeholder and the skip button glow all take the current player's
		// primaryBodyColor.
		header.color = currentMoonsterColor;
		playerImagePlaceholder.color = currentMoonsterColor;
		highlightBack.color = currentMoonsterColor;
		
		playerName.text = playerNameLabel.ToUpper();
		playerName.Commit();

		// The picture loads in a coroutine run on this HUD, scaled to 0.5 on x and y.
		StartCoroutine(fbConnector.displayPlayerImage(currentUserData.fbUserId,playerImagePlaceholder.transform,new Vector3(0.5f,0.5f,1),(PlayerHud)null));
	}
}
