/*
 * Plays a prerecorded tutorial move after the level loads, making the target moonster the current
 * player in place of the tagged player. The replay is read from a Resources text asset chosen by
 * the saved tutorial level. The first moonster's scores are replaced with gems carried from
 * earlier levels, and the opponent score is derived from the win threshold. When recording, the
 * finished history item and final state are written back out as a replay file.
 */
using UnityEngine;
using System;
using System.IO;
using SimpleJSON;

public class TutorialReplay : MonoBehaviour
{

  public bool isRecording;
  private bool isPlaying;
  private Moonster targetMoonster;
  private Moonster playerMoonster;

  public virtual void Start()
  {
    // Recording is turned off here whatever the inspector value, so Update starts playback.
    isRecording = false;
    playerMoonster = (Moonster) GameObject.FindGameObjectWithTag("CurrentPlayer").GetComponent(typeof(Moonster));
    playerMoonster.setCurrentPlayer(false);
    targetMoonster = (Moonster) GameObject.Find("Playground/Target_Moonster/Moonster").GetComponent(typeof(Moonster));
    targetMoonster.setCurrentPlayer(true);
    ((TutorialLogic) GetComponent(typeof(TutorialLogic))).findActiveMoonster();
    EventManager.trigger("currentPlayerSet");

    EventManager.subscribe("tutorialSuccess", this.saveReplay, this);
    EventManager.subscribe("tutorialFailure", this.saveReplay, this);

    if (isRecording)
    {
      Debug.Log("Tutorial replay level started in recording mode");
      PlayerPrefs.SetInt("tutorialPlayerGems", 0);
    }
  }

  public virtual void Update()
  {
    // The isPlaying guard makes playback start once, half a second after the level loads.
    if (!isPlaying && !isRecording && Time.timeSinceLevelLoad > .5f)
    {
      play();
    }
  }

  public static void loadReplayMove()
  {
    ReplayManager replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));

    // load file
    int tutorialStep = PlayerPrefs.GetInt("current_tutorial_level");
    // Tutorial level 2, for example, loads the asset "Tutorial2Replay"; if it is missing, nothing
    // is loaded.
    string tutorialStepFileName = "Tutorial" + tutorialStep + "Replay";
    TextAsset data = (TextAsset)Resources.Load(tutorialStepFileName, typeof(TextAsset));
    if (data)
    {
      String text = data.text;
      JSONClass replayObject = (JSONClass) JSON.Parse(text);

      // add in current score from first level for 2nd level+
      int initialPlayerGems = PlayerPrefs.GetInt("tutorialPlayerGems", 0);
      // Overwrites the first moonster's recorded starting and final scores with the carried gem
      // total.
      replayObject["historyItem"]["initialState"]["moonsterScores"][0] = new JSONData(initialPlayerGems);   

      // another hack so total score handles oppnent score carrying on
      replayObject["finalState"]["moonsterScores"][0] = new JSONData(initialPlayerGems);

      // process replay text data
      if (!replayManager.currentState) replayManager.createCurrentState();
      if (!replayManager.currentHistoryItem) replayManager.createHistoryItem();
      replayManager.currentHistoryItem.load(replayObject["historyItem"]);
      replayManager.currentState.load(replayObject["finalState"].AsObject);

      calcOpponentScore();


    }
  }

  public static void calcOpponentScore()
  {
    Config config = (Config) FindObjectOfType(typeof(Config));
    ReplayManager replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));

    if (replayManager.currentState && replayManager.currentState.moonsterScores[0] > 0)
    {
      // For example, with a threshold of 200 and a first score of 60, the second score is (200 -
      // 60 - 40) * 2 = 200. The score is left alone when the first score is 0.
      replayManager.currentState.moonsterScores[1] = (config.tutorialWinThreshold - replayManager.currentState.moonsterScores[0] - 1 * 40) * 2;
    }
  }

  public virtual void play()
  {
    isPlaying = true;

    ReplayManager replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));
    // A fresh history item and state must exist before loadReplayMove fills them and playReplay
    // runs.
    replayManager.clearRecording();
    replayManager.createHistoryItem();  //we think this is needed in order to load
    replayManager.currentHistoryItem.mode = HistoryItemMode.playing;
    replayManager.createCurrentState();

    loadReplayMove();
    replayManager.playReplay();

    AnalyticsWrapper.startTimer("replay");
    replayManager.currentHistoryItem.isPlaying = true;
  }


  public virtual void saveReplay()
  {
    if (!isRecording) return;
    ReplayManager replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));
    JSONClass replayData = new JSONClass();
    replayData["historyItem"] = replayManager.currentHistoryItem.toJSON();
    replayData["finalState"] = replayManager.currentState.toJSON();
    Debug.Log("Replay is:\n" + replayData.ToString());
    // The file is named after the loaded level and written under Assets/Resources, the folder
    // loadReplayMove reads from.
    File.WriteAllText("Assets/Resources/" + Application.loadedLevelName + ".txt", replayData.ToString());
  }




}
