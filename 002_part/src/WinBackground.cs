/*
 * Runs the animated win banner on the comparison screen, where the logged-in player is always
 * shown on the left. Awake widens and pushes the two banner halves off-screen, Start disables the
 * object, and setup must then run to pick the left and right players, colour the sprites and load
 * both match scores. startSequence slides the halves in and then chains updateLeaderPre, the
 * updateMatchScore coroutine and updateLeaderPost, which adds the winner's point, moves the crowns
 * and hands control back to the comparison screen. hide restores the player widgets that the
 * sequence turned off.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using SimpleJSON;

[System.Serializable]
public class WinBackground : MonoBehaviour 
{
	public float animationDuration;
	public EaseType animationMovementEase;
	public AudioClip backgroundSound;
	public AudioClip scoreChangeSound;
	public AudioClip winnerAnnouncedSound;
	
	private Config config;
	private ComparisonScreen comparisonScreen;
	private ReplayManager replayManager;
	private tk2dBaseSprite leftWiningBackground;
	private tk2dBaseSprite rightWiningBackground;
	private tk2dBaseSprite leftScoreBackground;
	private tk2dBaseSprite rightScoreBackground;
	private GameObject vsLabel;
	private float offset;
	private ComparisonUser leftPlayerObject;
	private ComparisonUser rightPlayerObject;
	private GameObject leftEdge;
	private GameObject rightEdge;	
	private GameObject matchCounterLeft;
	private GameObject matchCounterRight;
	
	private int LoggedInPlayerMatchScore;
	private int opponentPlayerMatchScore;
	
	/// <summary>
	/// Tint given to the winner's light sprite in updateLeaderPost.
	/// </summary>
	private Color lightColor = new Color32(118, 230, 216, 255);
	
	/// <summary>
	/// Set by updateLeaderPre only when one player strictly leads, and read by updateLeaderPost to
	/// decide who keeps the crown when the new point makes the scores equal.
	/// </summary>
	private int previousLeaderNumber;
	
	//has to be public otherwise Comparison Screen cannot access it
	public virtual string getLeadStatus()
	{
		// A tie counts as "leading", because only a strictly lower logged-in score gives "behind".
		return (LoggedInPlayerMatchScore < opponentPlayerMatchScore) ? "behind" : "leading";
	}
	
	public virtual string getGapStatus()
	{
		return (LoggedInPlayerMatchScore == opponentPlayerMatchScore) ? "tied" : "apart";
	}

	public virtual void Awake() 
	{   
        // The tk2d camera's target width is read once here and compared below with its native
        // width.
        int engineWidth = (int) ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.x;
	
		comparisonScreen = (ComparisonScreen)FindObjectOfType(typeof(ComparisonScreen));
		
		leftWiningBackground = (tk2dBaseSprite)GameObject.Find("WinBackgroundLeft").GetComponent(typeof(tk2dBaseSprite));
		rightWiningBackground = (tk2dBaseSprite)GameObject.Find("WinBackgroundRight").GetComponent(typeof(tk2dBaseSprite));
		leftScoreBackground = (tk2dBaseSprite)GameObject.Find("ScoreBackgroundLeft").GetComponent(typeof(tk2dBaseSprite));
		rightScoreBackground = (tk2dBaseSprite)GameObject.Find("ScoreBackgroundRight").GetComponent(typeof(tk2dBaseSprite));
		matchCounterLeft = leftScoreBackground.transform.Find("MatchCounter").gameObject;
		matchCounterRight = rightScoreBackground.transform.Find("MatchCounter").gameObject;
		
		leftEdge = GameObject.Find("EdgeLeft");
		rightEdge = GameObject.Find("EdgeRight");
		
		vsLabel = GameObject.Find("vs");
		
		//the target resolution (M gold) devices are 960x540, 
		//the black bars were appearing at the left
		//so, im using +ve and -ve offset, so the animation will be said
		if((float)engineWidth > ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionWidth)
			offset = engineWidth/2;
		else
			offset = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionWidth/2;
			
		// offset is half of the wider of the two widths, so each half banner spans a full screen
		// width; for example a 960 target and a 1280 native width give offset 640 and gap 1280.
		float gap = offset*2;
		
		Vector3 leftWiningSize = leftWiningBackground.visibleSize;
		leftWiningSize.x = gap;
		leftWiningBackground.visibleSize = leftWiningSize;
		Vector3 leftWiningPos = leftWiningBackground.transform.localPosition;
		// The left half is pushed offset units further left and the right half offset units
		// further right, which puts both off-screen until startSequence moves them back by the
		// same amount.
		leftWiningPos.x = leftWiningBackground.transform.localPosition.x - offset;
		leftWiningBackground.transform.localPosition = leftWiningPos;
		
		Vector3 rightWiningSize = rightWiningBackground.visibleSize;
		rightWiningSize.x = offset*2;
		rightWiningBackground.visibleSize = rightWiningSize;
		Vector3 rightWiningPos = rightWiningBackground.transform.localPosition;
		rightWiningPos.x = rightWiningBackground.transform.localPosition.x + offset; 
		rightWiningBackground.transform.localPosition = rightWiningPos;
		
		Vector3 leftScoreSize = leftScoreBackground.visibleSize;
		leftScoreSize.x = offset*2;
		leftScoreBackground.visibleSize = leftScoreSize;
		Vector3 rightScoreSize = rightScoreBackground.visibleSize;
		rightScoreSize.x = offset*2;
		rightScoreBackground.visibleSize = rightScoreSize;
	}
	
	public virtual void Start () 
	{
		config = (Config)FindObjectOfType(typeof(Config));
		replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
		
		// The object stays inactive until startSequence turns it on, so Config and ReplayManager
		// are looked up before it is disabled.
		gameObject.SetActive(false);
	}
	
	public virtual void Update() 
	{
	}
	
	public virtual void setup()
	{
		int loggedInPlayerNumber = config.loggedInPlayerNumber;
		// With two players, logged-in player 1 gives opponent (1+1)%2 = 0.
		int opponentPlayerNumber = (loggedInPlayerNumber+1) % config.numberOfPlayers;
		
		// send the ai game result to the node server
		bool playerMissedAndAiWon = (PlayerPrefs.HasKey("aiEndStateInSession_"+replayManager.currentSessionId) || (replayManager.currentState && replayManager.currentState.isPostAi) == true);
		
		// An aiWin message goes to the server only when an AI result was recorded for this
		// session, either by the PlayerPrefs key or by a current state marked isPostAi, and the
		// opponent is the winner.
		if(playerMissedAndAiWon && config.winnerPlayerNumber == opponentPlayerNumber)
		{
			var callbackParams = new JSONClass();
   	 		callbackParams["what"] = new JSONData("aiWin");
    		callbackParams["sessionId"] = new JSONData(replayManager.currentSessionId);
			callbackParams["winnerPlayerNumber"] = new JSONData(opponentPlayerNumber);
			
			WebViewObject.send("relayToServer", callbackParams);
		}
		
		// The player reserved for the logged-in user becomes the left side, and any other player
		// becomes the right side, with the last one in the list taking it.
		foreach(ComparisonUser player in comparisonScreen.allPlayerObjects)
		{
			if(player.reservedForLoggedInPlayer)
				leftPlayerObject = player;
			else
				rightPlayerObject = player;
		}
		
		((tk2dBaseSprite)leftWiningBackground.GetComponent(typeof(tk2dBaseSprite))).color = leftPlayerObject.moonsterAppearance.primaryBodyColor;
		((tk2dBaseSprite)rightWiningBackground.GetComponent(typeof(tk2dBaseSprite))).color = rightPlayerObject.moonsterAppearance.primaryBodyColor;
		
		((tk2dBaseSprite)leftScoreBackground.GetComponent(typeof(tk2dBaseSprite))).color = leftPlayerObject.moonsterAppearance.secondaryBodyColor;
		((tk2dBaseSprite)rightScoreBackground.GetComponent(typeof(tk2dBaseSprite))).color = rightPlayerObject.moonsterAppearance.secondaryBodyColor;
		
		((tk2dBaseSprite)leftEdge.GetComponent(typeof(tk2dBaseSprite))).color = leftPlayerObject.moonsterAppearance.secondaryBodyColor;
		((tk2dBaseSprite)rightEdge.GetComponent(typeof(tk2dBaseSprite))).color = rightPlayerObject.moonsterAppearance.secondaryBodyColor;
		
		((tk2dBaseSprite)matchCounterLeft.GetComponent(typeof(tk2dBaseSprite))).color = leftPlayerObject.moonsterAppearance.secondaryBodyColor;
		((tk2dBaseSprite)matchCounterRight.GetComponent(typeof(tk2dBaseSprite))).color = rightPlayerObject.moonsterAppearance.secondaryBodyColor;
		
		((tk2dBaseSprite)matchCounterLeft.GetComponent(typeof(tk2dBaseSprite))).color = leftPlayerObject.moonsterAppearance.secondaryBodyColor;
		((tk2dBaseSprite)matchCounterRight.GetComponent(typeof(tk2dBaseSprite))).color = rightPlayerObject.moonsterAppearance.secondaryBodyColor;
		
		((tk2dBaseSprite)matchCounterLeft.transform.Find("MatchCounterFront").GetComponent(typeof(tk2dBaseSprite))).color = leftPlayerObject.moonsterAppearance.primaryBodyColor;
		((tk2dBaseSprite)matchCounterRight.transform.Find("MatchCounterFront").GetComponent(typeof(tk2dBaseSprite))).color = rightPlayerObject.moonsterAppearance.primaryBodyColor;
		
		// These stored scores already include the winning point for a non-AI opponent win, as the
		// condition below shows.
		LoggedInPlayerMatchScore = replayManager.getMatchScoreByPlayerNumber(loggedInPlayerNumber);		
		opponentPlayerMatchScore = replayManager.getMatchScoreByPlayerNumber(opponentPlayerNumber);
		
		//special condition, because of the state is swtiched during animation
		if(config.winnerPlayerNumber != null && config.winnerPlayerNumber != config.loggedInPlayerNumber)
		{
			// The opponent's point is taken off here because updateMatchScore adds it again during
			// the animation, so the counters first show the score from before this game. The left
			// score is never reduced.
			if(!playerMissedAndAiWon)
				opponentPlayerMatchScore--;
		}		
		
		// Both counters show the scores from before this game until updateMatchScore raises the
		// winner's counter.
		updateMatchCounter(matchCounterLeft, LoggedInPlayerMatchScore);
		updateMatchCounter(matchCounterRight, opponentPlayerMatchScore);
	}
	
	public virtual void startSequence()
	{
		// These are the off-screen positions set in Awake. Moving them back by offset below gives
		// the resting positions for the tweens.
		Vector3 leftWiningBackgroundDefaultPos = leftWiningBackground.transform.localPosition;
		Vector3 rightWiningBackgroundDefaultPos = rightWiningBackground.transform.localPosition;
		
		AudioSource.PlayClipAtPoint(backgroundSound, Camera.mainCamera.transform.position);
		
		updateRoundsLabel();
		
		leftWiningBackgroundDefaultPos.x += offset;
		rightWiningBackgroundDefaultPos.x -= offset;
		
		leftScoreBackground.renderer.enabled = false;
		rightScoreBackground.renderer.enabled = false;
		
		vsLabel.renderer.enabled = false;
		
		matchCounterLeft.SetActive(false);
		matchCounterRight.SetActive(false);
		
		leftPlayerObject.gemBar.gameObject.SetActive(false);
		rightPlayerObject.gemBar.gameObject.SetActive(false);
		
		leftPlayerObject.nameLabel.color = Color.white;
		rightPlayerObject.nameLabel.color = Color.white;
		
		leftPlayerObject.scoreLabel.gameObject.SetActive(false);
		rightPlayerObject.scoreLabel.gameObject.SetActive(false);
		
		// The score widgets are hidden first, so that enabling the banner shows only the sliding
		// halves and the name labels.
		gameObject.SetActive(true);
		
		// The loser gets the mad face. If the right player is not the winner then the right player
		// lost, otherwise the left player lost.
		if(rightPlayerObject.playerNumber != config.winnerPlayerNumber)
			rightPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_mad_front);
		else
			leftPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_mad_front);
		
		// Both tweens last 0.5 seconds. Only the right tween has a completion callback, so the
		// rest of the sequence runs when the right half arrives.
		HOTween.To(leftWiningBackground.transform, 0.5f, new TweenParms().Prop("localPosition", leftWiningBackgroundDefaultPos).Ease(animationMovementEase));
		// After the slide, the completion callback reveals the score backgrounds, "vs" and the
		// counters, sets the crowns for the old scores, and then starts the score coroutine.
		HOTween.To(rightWiningBackground.transform, 0.5f, new TweenParms().Prop("localPosition", rightWiningBackgroundDefaultPos).Ease(animationMovementEase).OnComplete(delegate()
		{
			leftScoreBackground.renderer.enabled = true;
			rightScoreBackground.renderer.enabled = true;
			
			vsLabel.renderer.enabled = true;
			
			matchCounterLeft.SetActive(true);
			matchCounterRight.SetActive(true);
			
			leftPlayerObject.rays.color = Color.white;
			rightPlayerObject.rays.color = Color.white;

			updateLeaderPre();
			
			StartCoroutine(updateMatchScore());
		}));
	}
	
	//updates the crowns state before the counters are updated
	public virtual void updateLeaderPre()
	{
		bool leftCrownVisible;
		bool rightCrownVisible;

		// Equal scores of 0 show no crown. Equal non-zero scores before the winner's point mean
		// the winner is about to go ahead, so the crown starts on the other player.
		if(LoggedInPlayerMatchScore == opponentPlayerMatchScore)
		{
			if(LoggedInPlayerMatchScore == 0)
			{
				leftCrownVisible = false;
				rightCrownVisible = false;
			}
			else
			{	
				if(leftPlayerObject.playerNumber == config.winnerPlayerNumber)
				{
					leftCrownVisible = false;
					rightCrownVisible = true;
				}
				else
				{
					leftCrownVisible = true;
					rightCrownVisible = false;	
				}
			}		
		}
		else if(LoggedInPlayerMatchScore > opponentPlayerMatchScore)
		{
			leftCrownVisible = true;
			rightCrownVisible = false;
			
			// previousLeaderNumber is recorded only when someone strictly leads, and keeps its
			// earlier value on a tie.
			previousLeaderNumber = config.loggedInPlayerNumber;
		}
		else
		{
			leftCrownVisible = false;
			rightCrownVisible = true;
			
			previousLeaderNumber = ((config.loggedInPlayerNumber + 1) % config.numberOfPlayers);
		}
		
		leftPlayerObject.crown.renderer.enabled = leftCrownVisible;
		rightPlayerObject.crown.renderer.enabled = rightCrownVisible;	
	}
	
	//not to be called this method directly, 
	//its being called at updateMatchScore(), so no need to worry
	public virtual IEnumerator updateLeaderPost()
	{
		bool leftCrownVisible;
		bool rightCrownVisible;

		// At this point the winner's point has been added. Equal scores mean the winner has just
		// drawn level, so the crown goes to whichever side was not the previous leader.
		if(LoggedInPlayerMatchScore == opponentPlayerMatchScore)
		{
			if(leftPlayerObject.playerNumber == previousLeaderNumber)
			{
				leftCrownVisible = false;
				rightCrownVisible = true;
			}
			else
			{
				leftCrownVisible = true;
				rightCrownVisible = false;
			}				
		}
		else if(LoggedInPlayerMatchScore > opponentPlayerMatchScore)
		{
			leftCrownVisible = true;
			rightCrownVisible = false;
		}
		else
		{
			leftCrownVisible = false;
			rightCrownVisible = true;
		}
		
		leftPlayerObject.crown.renderer.enabled = leftCrownVisible;
		rightPlayerObject.crown.renderer.enabled = rightCrownVisible;
			
		leftPlayerObject.lightObject.renderer.enabled = true;
		rightPlayerObject.lightObject.renderer.enabled = true;
		
		// The winner's light is tinted, the winner laughs, and the loser gets a fierce face turned
		// toward the winner's side.
		if(leftPlayerObject.playerNumber == config.winnerPlayerNumber)
		{
			((tk2dBaseSprite)leftPlayerObject.lightObject.GetComponent(typeof(tk2dBaseSprite))).color = lightColor;
			
			leftPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_laughing_front);
			rightPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_fierce_right);	
		}
		else
		{
			((tk2dBaseSprite)rightPlayerObject.lightObject.GetComponent(typeof(tk2dBaseSprite))).color = lightColor;
			
			rightPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_laughing_front);
			leftPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_fierce_left);
		}
		
		AudioSource.PlayClipAtPoint(winnerAnnouncedSound, Camera.mainCamera.transform.position);
		
		// After one second the comparison screen is told that the banner has finished.
		yield return new WaitForSeconds(1); //changing states
		
		comparisonScreen.onWinbackgroundComplete();
		
		// The share button appears only outside the tutorial, and only when the stored
		// "facebookConnected" string is exactly "true".
		if(!config.tutorial)
		{
			if(PlayerPrefs.GetString("facebookConnected") == "true")
				comparisonScreen.shareButton.SetActive(true);
		}		
	}
	
	public virtual IEnumerator updateMatchScore()
	{
		int loggedInPlayerNumber = config.loggedInPlayerNumber;
		int opponentPlayerNumber = (loggedInPlayerNumber + 1) % config.numberOfPlayers;
		
		// There is a one-second pause after the slide before the winner's counter goes up.
		yield return new WaitForSeconds(1);
		
		//selecting the winner
		if(leftPlayerObject.playerNumber == config.winnerPlayerNumber)
		{
			// The winner's score goes up by one here, which undoes the decrement made in setup.
			// For example, stored scores of 2–3 with an opponent win are shown as 2–2 and then
			// become 2–3.
			LoggedInPlayerMatchScore++;
			updateMatchCounter(matchCounterLeft, LoggedInPlayerMatchScore);
			leftPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_up);
			
		}
		else
		{
			opponentPlayerMatchScore++;
			updateMatchCounter(matchCounterRight, opponentPlayerMatchScore);
			rightPlayerObject.moonsterAppearance.updateFace(MoonsterFaceStates.face_happy_up);
		}
		
		// In pass-and-play the updated scores are written back to the replay manager's array,
		// indexed by player number.
		if(config.passAndPlay)
		{
			replayManager.passAndPlayMatchScores[loggedInPlayerNumber] = LoggedInPlayerMatchScore;
			replayManager.passAndPlayMatchScores[opponentPlayerNumber] = opponentPlayerMatchScore;
		}
		
		AudioSource.PlayClipAtPoint(scoreChangeSound, Camera.mainCamera.transform.position);
		
		updateRoundsLabel();
		
		// There is a one-second pause for the counter animations before updateLeaderPost settles
		// the crowns and faces.
		yield return new WaitForSeconds(1); //animations
		
		StartCoroutine(updateLeaderPost());
	}
	
	//updates the specified match counter
	public virtual void updateMatchCounter(GameObject counter, int score)
	{
		// Each counter has two digit labels: MatchCounterLabel0 holds the tens digit and
		// MatchCounterLabel1 holds the ones digit.
		tk2dTextMesh tensCounter = (tk2dTextMesh)counter.transform.Find("MatchCounterLabel0").GetComponent(typeof(tk2dTextMesh));
		tk2dTextMesh oneCounter = (tk2dTextMesh)counter.transform.Find("MatchCounterLabel1").GetComponent(typeof(tk2dTextMesh));

		// A score of 7 is formatted as "07", so the tens label gets "0" and the ones label gets
		// "7".
		tensCounter.text = formatMatchScore(score)[0].ToString();
		oneCounter.text = formatMatchScore(score)[1].ToString();
				
		tensCounter.Commit();
		oneCounter.Commit();
	}

	
	//the labe, not the counter
	public virtual void updateRoundsLabel()
	{
		int gameNumber;
		tk2dTextMesh roundCounter = (tk2dTextMesh)GameObject.Find("HeaderText").GetComponent(typeof(tk2dTextMesh));
		// The round number is the sum of both match scores, so scores of 3 and 2 show "GAME #5".
		// It is called before and after the winner's point, so the number goes up by one during
		// the sequence.
		gameNumber = LoggedInPlayerMatchScore + opponentPlayerMatchScore;
		roundCounter.text = "GAME #" + gameNumber;
		roundCounter.Commit();
	}
	
	public virtual string formatMatchScore(object matchScore)
	{
		// Scores above 99 are capped at 99, so the two-digit counter never overflows. The argument
		// must be a boxed int.
		int cappedScore = Mathf.Min((int)matchScore, 99);
		
		string matchNumStr = cappedScore.ToString();
		// Single-digit scores get a leading zero, so index 1 is always valid for scores from 0 to
		// 99.
		if(matchNumStr.Length < 2)
			matchNumStr = "0" + matchNumStr;
		return matchNumStr;
	}
	
	public virtual void hide()
	{
		// leftPlayerObject is assigned only in setup, so this check lets hide run safely before
		// any sequence has been set up.
		if(leftPlayerObject)
		{
			leftPlayerObject.gemBar.gameObject.SetActive(true);
			rightPlayerObject.gemBar.gameObject.SetActive(true);
			leftPlayerObject.scoreLabel.gameObject.SetActive(true);
			rightPlayerObject.scoreLabel.gameObject.SetActive(true);
			
			leftPlayerObject.crown.renderer.enabled = false;
			rightPlayerObject.crown.renderer.enabled = false;
			
			leftPlayerObject.lightObject.renderer.enabled = false;
			rightPlayerObject.lightObject.renderer.enabled = false;
			
			comparisonScreen.shareButton.SetActive(false);
		}

		// The banner is always deactivated, even when no player widgets needed restoring.
		gameObject.SetActive(false);
	}
	
	public virtual void Main() 
	{
	}
}
