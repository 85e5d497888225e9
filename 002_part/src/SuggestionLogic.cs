/*
 * Picks which suggestion the player sees next and creates or reuses the panel that shows it.
 * setCurrentSuggestion walks a fixed priority list and stores the winner in currentSuggestionType,
 * along with its participantId or reward. It also bumps PlayerPrefs counters that persist between
 * sessions and cap how often some suggestions repeat. Config and ReplayManager, found in Awake,
 * supply the limits, economy rewards and candidate ids, so Awake must run before any selection.
 */
using UnityEngine;

[System.Serializable]
public class SuggestionLogic : MonoBehaviour {

  public SuggestionTypes currentSuggestionType;
  public string participantId;
  public int reward;
  public bool isSuggestedSessionToPlayNew;
  public bool nudgedThisCycle;

  private Config config;
  private ReplayManager replayManager;

  
  /// <summary>
  /// An existing SuggestionPanel in the scene is reused. Otherwise the SuggestionPanel prefab is
  /// loaded from Resources, parented under the BottomMiddle object, placed at its originalPosition
  /// and updated for its type.
  /// </summary>
  public static SuggestionPanel setupSuggestionPanel () {
    if(FindObjectOfType(typeof(SuggestionPanel))) { 
      return (SuggestionPanel) ((SuggestionPanel) FindObjectOfType(typeof(SuggestionPanel))).GetComponent(typeof(SuggestionPanel)); 
    } else {
      GameObject suggestionPanelObject = Instantiate( Resources.Load("SuggestionPanel") ) as GameObject;
      SuggestionPanel suggestionPanel = (SuggestionPanel) suggestionPanelObject.GetComponent(typeof(SuggestionPanel));

      suggestionPanel.transform.parent = GameObject.Find("BottomMiddle").transform;
      // The local position is set after parenting, so originalPosition is taken relative to
      // BottomMiddle.
      suggestionPanel.transform.localPosition = suggestionPanel.originalPosition;
      suggestionPanel.updateByType();

      return suggestionPanel;
    }
  }

  
  public void Awake(){
    config =  (Config) FindObjectOfType(typeof(Config));
    replayManager =  (ReplayManager) FindObjectOfType(typeof(ReplayManager));
  }

  
  public void Update(){
  }


  /// <summary>
  /// The first matching branch wins. Branches that don't set participantId or reward leave the
  /// earlier values in place. Each time a capped suggestion is chosen, its PlayerPrefs counter goes
  /// up by one, so every call counts toward the limits.
  /// </summary>
  public void setCurrentSuggestion(){

    SuggestionTypes theCurrentSuggestionType = new SuggestionTypes();

    //max amount of new games with suggested random friend can be more if the user is not connected to facebook 
    int _maxNewGameRandomSuggestionCount = config.maxNewGameRandomSuggestionCount;
    // For example, with a configured limit of 3, a player without Facebook gets up to 5 random
    // new-game suggestions.
    if (!isFacebookConnected()) _maxNewGameRandomSuggestionCount += 2;

    //new game with random or suggested friend is only performed for the first five sessions 
    bool canSuggestFriendForNewGame = replayManager.sessionCount < 5 && PlayerPrefs.GetInt("Suggestion_NewGameFriendCount", 0) < config.maxNewGameFriendSuggestionCount;
    bool canSuggestRandomForNewGame = replayManager.sessionCount < 5 && PlayerPrefs.GetInt("Suggestion_NewGameRandomCount", 0) < _maxNewGameRandomSuggestionCount;

    // Once the recentlyUnlockedArena key exists, random new games can be suggested whatever the
    // session count or counter.
    bool isIntroComplete = PlayerPrefs.HasKey("recentlyUnlockedArena");


    // A pending turn comes first.
    if (!string.IsNullOrEmpty(replayManager.suggestedSessionToPlayParticipantId)) {
      theCurrentSuggestionType = SuggestionTypes.MyTurn;
      participantId = replayManager.suggestedSessionToPlayParticipantId;
      isSuggestedSessionToPlayNew = replayManager.isSuggestedSessionToPlayNew;
      
    }else if (!string.IsNullOrEmpty(replayManager.suggestedFriendInviteeId) && canSuggestFriendForNewGame) {
      theCurrentSuggestionType = SuggestionTypes.NewGameFriend;
      participantId = replayManager.suggestedFriendInviteeId;
      PlayerPrefs.SetInt( "Suggestion_NewGameFriendCount", PlayerPrefs.GetInt("Suggestion_NewGameFriendCount") + 1 );
      
    }else if (!string.IsNullOrEmpty(replayManager.suggestedRandomInviteeId) && ( canSuggestRandomForNewGame || isIntroComplete ) ) {
      theCurrentSuggestionType = SuggestionTypes.NewGameRandom;
      participantId = replayManager.suggestedRandomInviteeId;
      PlayerPrefs.SetInt( "Suggestion_NewGameRandomCount", PlayerPrefs.GetInt("Suggestion_NewGameRandomCount") + 1 );
      
    }else if (!string.IsNullOrEmpty(replayManager.suggestedSessionToNudgeParticipantId) && !nudgedThisCycle) {
      theCurrentSuggestionType = SuggestionTypes.Nudge;
      participantId = replayManager.suggestedSessionToNudgeParticipantId;
      nudgedThisCycle = true;

    }else if (!isFacebookConnected()) {
      theCurrentSuggestionType = SuggestionTypes.FacebookConnect;
      reward = config.economySettings["fbConnectReward"].AsInt;
      
    } else if (!string.IsNullOrEmpty(replayManager.suggestedViralInviteeId) && PlayerPrefs.GetInt("Suggestion_InviteCount", 0) < config.maxInviteCount) {
      theCurrentSuggestionType = SuggestionTypes.Invite;
      participantId = replayManager.suggestedViralInviteeId;
      reward = config.economySettings["inviteReward"].AsInt;
      PlayerPrefs.SetInt( "Suggestion_InviteCount", PlayerPrefs.GetInt("Suggestion_InviteCount") + 1 );
      
    } else if (isFacebookConnected() && PlayerPrefs.GetString("SharedApp", "false") != "true") {
      theCurrentSuggestionType = SuggestionTypes.Share;
      reward = config.economySettings["shareReward"].AsInt;
      
    } else {
      // This is the fallback when no other suggestion applies.
      theCurrentSuggestionType = SuggestionTypes.NextButton;
    }

    currentSuggestionType = theCurrentSuggestionType;

  }
  


  /// <summary>
  /// This returns true only when the facebookConnected pref holds exactly the string "true".
  /// </summary>
  public bool isFacebookConnected(){
    return (PlayerPrefs.HasKey("facebookConnected") && PlayerPrefs.GetString("facebookConnected") == "true");
  }
    
}
