/*
 * Drives an on-screen banner that reacts to game events: plain messages, finish-line misses,
 * end-of-game results with a delayed reward, and level-up rewards. Handlers registered in Start
 * set the text, tint the background with the current player's primary body color, and switch
 * renderers on or off. Reward messages also shrink the text and place a prize icon beside it. hide
 * undoes the prize layout and announces itself through messageBannerHideComplete.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

[System.Serializable]
public class MessageBanner : MonoBehaviour {

    public int hideDelaySeconds = 2;
    public AudioClip winningSound;
    public AudioClip loosingSound;
    public AudioClip prizeSound;
    public AudioClip noStashingSound;

    private Config config;
    private tk2dBaseSprite bannerBackground; 
    private tk2dTextMesh messageTextHolder;
    private tk2dBaseSprite prizeIcon;
    private GameObject messageHolder;
    private ReplayManager replayManager;

    private Vector3 originalTextScale;


    public void Start () {
      // Config and ReplayManager are looked up once here, and the handlers below read them for
      // tutorial, pass-and-play, economy and current-player data.
      config =  (Config) FindObjectOfType(typeof(Config));
      replayManager =  (ReplayManager) FindObjectOfType(typeof(ReplayManager));

      int cameraWidth = (int) ( (tk2dCamera) Camera.main.GetComponent(typeof(tk2dCamera)) ).TargetResolution.x;

      bannerBackground = (tk2dBaseSprite) GetComponent ( typeof ( tk2dBaseSprite ) );

      messageTextHolder = (tk2dTextMesh) GetComponentInChildren ( typeof ( tk2dTextMesh ) );
      messageHolder = transform.Find ("MessageHolder").gameObject;
      // This is captured before any prize layout shrinks the text, so unsetPrizeMessage can
      // restore the size.
      originalTextScale = messageTextHolder.scale;

      // The prize icon is the first tk2d sprite found under MessageHolder. It starts hidden, and
      // only setPrizeMessage turns it on.
      prizeIcon = (tk2dBaseSprite) messageHolder.GetComponentInChildren ( typeof ( tk2dBaseSprite ));
      prizeIcon.gameObject.renderer.enabled = false;

      // The showMessageBanner event passes its text straight to show.
      EventManager.subscribe ("showMessageBanner", show, this);
      
      EventManager.subscribe ("engGameSequenceStart", onEndGameSequence, this);
      EventManager.subscribe ("levelUpReward", onLevelUpReward, this);
      EventManager.subscribe ("showFinishLineMissedBanner", onFinishLineMissed, this);
      EventManager.subscribe ("hideMessageBanner", onHideMessageBanner, this);

      // The banner stays invisible until an event shows it.
      visualyHide();
      
    }


    public void FixedUpdate () {
    }


    public void show (string messageText) {

      // The background tint is applied inside the callback, from the primaryBodyColor of the
      // current player's appearance. The text and visibility are set right after the request is
      // made.
      CustomizationLogic.getAppearanceByPlayerNumber( 
        replayManager.currentPlayerNumber,
        delegate(JSONNode appearance) { 
          bannerBackground.color = appearance["primaryBodyColor"].AsColor32;
        },
        this
      );

      updateMessageText(messageText);
      visualyShow ();
    }


    public void onHideMessageBanner () {
      this.hide();
    }


    /// <summary>
    /// The event fires before unsetPrizeMessage resets the layout. After the reset, the next plain
    /// message uses the original text scale and a holder at x 0.
    /// </summary>
    public void hide () {
      visualyHide ();
      EventManager.trigger ("messageBannerHideComplete");
      unsetPrizeMessage ();
    }


    /// <summary>
    /// Every child renderer except the prize icon's is enabled, so the icon's visibility stays
    /// under setPrizeMessage and unsetPrizeMessage alone.
    /// </summary>
    public void visualyShow () {
      //enable rendering of all components.
      Component[] components = GetComponentsInChildren (typeof (Renderer));
      foreach (Component c in components) {

        //dirty exception about the prize icon that is turned off in specific valid cases.
        if (c.gameObject != prizeIcon.gameObject) {
          c.gameObject.renderer.enabled = true;
        }
      }
      
      gameObject.renderer.enabled = true;
    }


    /// <summary>
    /// Like visualyShow, this skips the prize icon, so a shown icon stays rendered until
    /// unsetPrizeMessage runs, as it does in hide.
    /// </summary>
    public void visualyHide () {
      //disable rendering of all components.
      Component[] components = GetComponentsInChildren (typeof (Renderer));
      foreach (Component c in components) {
        
        //dirty exception about the prize icon that is turned off in specific valid cases.
        if (c.gameObject != prizeIcon.gameObject) {
          c.gameObject.renderer.enabled = false;
        }
      }
      
      gameObject.renderer.enabled = false;
    }


    public void updateMessageText(string messageText) {
      messageTextHolder.text = messageText;
      // Commit rebuilds the tk2d text mesh so the new string is displayed.
      messageTextHolder.Commit();
    }


    /// <summary>
    /// The result sound and text appear at once. In pass-and-play the sequence completes
    /// immediately; otherwise a coroutine adds the reward step first.
    /// </summary>
    public void onEndGameSequence (bool win) {

      if ( win ) {
         AudioSource.PlayClipAtPoint(winningSound, Camera.mainCamera.transform.position);
         updateMessageText ("YOU WIN!");
      }else{
         AudioSource.PlayClipAtPoint(loosingSound, Camera.mainCamera.transform.position);
         updateMessageText ("YOU LOSE!");
      }

      // The analytics value is 1 for a win and 0 for a loss.
      AnalyticsWrapper.sendEvent ("endOfTurn:gameCompleted", win ? 1 : 0);

      visualyShow();


      //when P&P, EndGameSequenceComplete it´s going to be triggered earlier; 

      if (!config.passAndPlay) StartCoroutine(startEndGameSequenceDuration(win));
      else EventManager.trigger("EndGameSequenceComplete");

    } 


    /// <summary>
    /// With the default hideDelaySeconds of 2, the result text shows for 4 seconds and the reward
    /// line with its prize icon for 2 more; then EndGameSequenceComplete fires. The banner is not
    /// hidden here.
    /// </summary>
    public IEnumerator startEndGameSequenceDuration(bool win) {

      //wait just an instance for the winning sound to begin.
      yield return new WaitForSeconds (hideDelaySeconds + 2);

      int rewardAmount;

      if (win) {
        // Tutorial wins pay a fixed 5000. Other wins and all losses read winningReward or
        // losingReward from the economy settings.
        if (config.tutorial) {
          updateMessageText("TUTORIAL REWARD    5,000");
          rewardAmount = 5000;

        }else{
          rewardAmount = config.economySettings["winningReward"].AsInt;
          updateMessageText ("WINNER REWARD    " + rewardAmount);
        }
         
      }else{
        rewardAmount = config.economySettings["losingReward"].AsInt;
        updateMessageText ("GAME REWARD    " + rewardAmount);
      }
        
      // The amount sent with coinsAward is the same value shown in the text.
      EventManager.trigger ("coinsAward", rewardAmount);
      setPrizeMessage(true);

      yield return new WaitForSeconds (hideDelaySeconds);

      EventManager.trigger ("EndGameSequenceComplete");

    }


    public void setPrizeMessage(bool playSound){
      float textWidth = 0;

      // The text is shrunk to 0.38 and committed before its width is measured below.
      messageTextHolder.scale = new Vector3( 0.38f, 0.38f, messageTextHolder.scale.z );
      messageTextHolder.Commit();

      textWidth = messageTextHolder.GetEstimatedMeshBoundsForString(messageTextHolder.text).size.x;

      prizeIcon.gameObject.renderer.enabled = true;

      if ( playSound) AudioSource.PlayClipAtPoint(prizeSound, Camera.mainCamera.transform.position);

      // The icon goes half the text width plus 30 from the holder's origin, so a 200-wide string
      // puts it at x = 100 + 30 = 130. The holder then moves the whole group 25 units left.
      prizeIcon.transform.localPosition = new Vector3(  textWidth / 2 + 30, prizeIcon.transform.localPosition.y, prizeIcon.transform.localPosition.z   );
      messageHolder.transform.localPosition = new Vector3(  -25, messageHolder.transform.localPosition.y, messageHolder.transform.localPosition.z   );
      
    }


    public void unsetPrizeMessage(){
      messageTextHolder.scale = originalTextScale;
      messageTextHolder.Commit();

      prizeIcon.gameObject.renderer.enabled = false;

      // Setting x back to 0 undoes the -25 shift from setPrizeMessage; y and z are kept.
      messageHolder.transform.localPosition = new Vector3(  0, messageHolder.transform.localPosition.y, messageHolder.transform.localPosition.z   );
    }


    /// <summary>
    /// Unlike the end-game path, the reward text, coin award, prize icon and banner all appear at
    /// once, with no delay and no completion event.
    /// </summary>
    public void onLevelUpReward () {

      int rewardAmount = 0;

      // This is skipped when no ReplayManager was found, and the previous tint stays.
      if (replayManager) CustomizationLogic.getAppearanceByPlayerNumber( 
        replayManager.currentPlayerNumber,
        delegate(JSONNode appearance) { 
          bannerBackground.color = appearance["primaryBodyColor"].AsColor32;
        },
        this
      );


      // The reward is 5000 in the tutorial, else the economy levelupReward key if present, else
      // 100.
      if ( config && config.tutorial ) {
        rewardAmount = 5000;
      } else if ( config && config.economySettings.HasKey("levelupReward") ){
        rewardAmount = config.economySettings["levelupReward"].AsInt;
      } else{
        rewardAmount = 100;
      }
      

      updateMessageText("LEVEL REWARD    " + rewardAmount);

      // During the tutorial, coins are awarded only in the scene named LevelUp; outside the
      // tutorial they are always awarded.
      if ( !config.tutorial || Application.loadedLevelName == "LevelUp" ) EventManager.trigger ("coinsAward", rewardAmount);

      setPrizeMessage(true);

      visualyShow();
    }


    public void onFinishLineMissed (int stasherPlayerNumber) {
      // The miss sound plays only when a clip is assigned, and then the text goes through show
      // like any other message.
      if (noStashingSound)AudioSource.PlayClipAtPoint(noStashingSound, Camera.mainCamera.transform.position);
      this.show ("FINISH LINE MISSED");
    }

    
}
