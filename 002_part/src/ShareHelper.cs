using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

[System.Serializable]
public class ShareHelper : MonoBehaviour
{
    public Rect region;
    public bool takeScreenshot = false;

    Config config;
    ReplayManager replayManager;
    FacebookConnector facebookConnector;
    GameObject shareSpinner;

    string pendingShareKey;
    string linkName;
    string linkCaption;

    public void Awake()
    {
        config = (Config)FindObjectOfType(typeof(Config));
        replayManager = (ReplayManager)FindObjectOfType(typeof(ReplayManager));
        facebookConnector = (FacebookConnector)FindObjectOfType(typeof(FacebookConnector));
        shareSpinner = GameObject.Find("ShareSpinner").gameObject;
    }

    // Use this for initialization
    public void Start()
    {
        if (config && config.economySettings != null && config.economySettings.HasKey("shareCameraSettings"))
        {
            transform.localPosition = config.economySettings["shareCameraSettings"]["localPosition"].AsVector3;
            region.y = config.economySettings["shareCameraSettings"]["regionY"].AsInt;
            ((tk2dCamera) GetComponent(typeof(tk2dCamera))).ZoomFactor = config.economySettings["shareCameraSettings"]["zoomFactor"].AsFloat;
            linkName = config.economySettings["shareCameraSettings"]["linkName"].Value;
            linkCaption = config.economySettings["shareCameraSettings"]["linkCaption"].Value;
        }

        shareSpinner.SetActive(false);

        EventManager.subscribe("ShareWin", new CallableAction(shareWin), this);  // Share after claiming win bonus
        EventManager.subscribe("ShareSuggestionAccepted", new CallableAction(shareGeneral), this);  // Share after receiving a gift or other non-"Win"
        EventManager.subscribe("FBLoginSuccess", new CallableAction(onFbLogin), this);
        EventManager.subscribe("shareCompleted", new CallableAction<string>(onShareCompleted), this);
    }

    // Commands
    public virtual void shareWin()  // Share by default, used to send a win share
    {
        Debug.Log("share win");
        shareSpinner.SetActive(true);
        StartCoroutine(shareWinCoroutine());
    }

    public virtual IEnumerator shareWinCoroutine()  // Share by default, used to send a win share
    {
        // Running this one frame later also lets the spinner activated in shareWin be shown before
        // the share begins.
        yield return null;    // delaying the execution by one frame, otherwise it freezes on Init, for some reason

        // Check if it's connected to Facebook, if it's not, login.
        verifyFbConnected();

        attemptShare("auto");  // "auto" specifies that it's a win share
    }

    public virtual void shareGeneral()
    {
        // Records that the player has shared at least once.
        PlayerPrefs.SetString("SharedApp", "true");

        Debug.Log("share general");
        verifyFbConnected();
        attemptShare("general");
    }

    public virtual void onFbLogin()
    {
        Debug.Log("onFbLogin");
        // Finishes a share that was deferred until login succeeded. The key is cleared afterwards
        // so the same share is not posted twice.
        if ((string.IsNullOrEmpty(pendingShareKey)) == false)
        {
            actualShare(pendingShareKey);
            pendingShareKey = null;
        }
    }

    // Executed after rendering the share camera
    public virtual void OnPostRender()
    {
        if (takeScreenshot == false)
        {
            return;
        }

        // Cleared before capturing, so exactly one screenshot is taken per request.
        takeScreenshot = false;
        captureScreenshot();
    }

	// Crop captured image to the correct size (must match share minigames location/size)
    public virtual void captureScreenshot()
    {
        tk2dCamera tk2dCamera = (tk2dCamera) GameObject.Find("tk2dCamera").GetComponent(typeof(tk2dCamera));
        int resX = (int) tk2dCamera.TargetResolution.x;
        int resY = (int) tk2dCamera.TargetResolution.y;

        Texture2D rawTex = new Texture2D(resX, resY, TextureFormat.ARGB32, false);
        // ReadPixels copies from the render target active during OnPostRender, which is why this
        // is called from there.
        rawTex.ReadPixels(new Rect(0, 0, resX, resY), 0, 0);
        rawTex.Apply();

        // Crop image, you must create a region that matches the minigame location/size
        Texture2D trimTex = new Texture2D((int) region.width, (int) region.height);
        // The region must lie inside the target resolution, because GetPixels reads exactly that
        // rectangle.
        trimTex.SetPixels(rawTex.GetPixels((int) region.x, (int) region.y, (int) region.width, (int) region.height));

        // Encode Png to bytes, and clean up the other textures
        byte[] bytes = trimTex.EncodeToPNG();
        Destroy(rawTex);
        Destroy(trimTex);

        StartCoroutine(uploadImage(bytes));
    }

    // Check if it's actually connected
    public virtual void verifyFbConnected()
    {
        if (PlayerPrefs.GetString("facebookConnected") != "true")
        {
            Debug.Log("Not yet FB connected");
            facebookConnector.login();
        }
    }

    // Upload image to S3 creating a key name based on the playerid and epoch time
    public virtual IEnumerator uploadImage(byte[] bytes)
    {
        verifyFbConnected();

        WWWForm form = new WWWForm();
        // The key combines the player's Facebook id with the epoch time. The same key is later
        // used as the picture path in the share.
        string keyName = "capture_" + replayManager.getFbUserIdByPlayerNumber(config.loggedInPlayerNumber) + "_" + AnalyticsWrapper.getEpochTime() + ".png";
        form.AddField("key", keyName);
        form.AddField("acl", "public-read");
        form.AddField("x-amz-storage-class", "REDUCED_REDUNDANCY");
        form.AddBinaryData("file", bytes);

        WWW www = new WWW("http://screenshots.example/", form);
        yield return www;

        if (string.IsNullOrEmpty(www.error) == false) 
        {
            Debug.LogError("Failed to upload image to s3: " + www.error);
        }
        else
        {
            Debug.Log("S3 response was " + www.text);
            // The share is only attempted after a successful upload, so the picture link points to
            // an image that exists.
            attemptShare(keyName);
        }
    }

    // Attempt the share locally and send logging to server
    public virtual void attemptShare(string keyName)
    {
        if (!replayManager)
            replayManager = (ReplayManager) FindObjectOfType(typeof(ReplayManager));

        // Only the exact key "general" is logged as a general share. "auto" and uploaded image
        // keys are logged as win shares.
        if (keyName == "general")
            facebookConnector.lastShareType = "general"; //used for logging
        else
            facebookConnector.lastShareType = "win";

        AnalyticsWrapper.sendEvent("<levelPrefix>:" + facebookConnector.lastShareType + "Share:attempted", SimpleJSON.JSON.Parse("{\"sendToServer\": true}").AsObject);

        // Command to Open Facebook dialog
        if (PlayerPrefs.GetString("facebookConnected") == "true")
            actualShare(keyName);
        else
            pendingShareKey = keyName;
    }

    // Calculate winning share copy and image, saves it on an object and returns it
    public virtual JSONClass calcWinShareData()
    {
        string characterScoreType = null;
        if (config.winnerPlayerNumber == config.loggedInPlayerNumber)
            characterScoreType = "winner";
        else
            characterScoreType = "loser";

        string leadStatus = "NA";
        string gapStatus = "NA";

        WinBackground winBackground = (WinBackground) FindObjectOfType(typeof(WinBackground));
        if (winBackground)
        {
            leadStatus = winBackground.getLeadStatus();
            gapStatus = winBackground.getGapStatus();
        }

        // The lookup key is built from the winner/loser result, then the lead status, then the gap
        // status. Both statuses stay "NA" when there is no WinBackground, so the settings need an
        // "NA" branch.
        JSONClass shareDataObj = config.economySettings["shareData"][characterScoreType][leadStatus][gapStatus].AsObject;
        // Gives the name of the stock image used for "auto" shares, for example winner_NA_NA.png.
        shareDataObj["keyName"] = new JSONData(characterScoreType + "_" + leadStatus + "_" + gapStatus + ".png");

        return shareDataObj;
    }

    // Replace placeholders in title and caption (from economySettings) with the players' match values
    public virtual string parseShareText(string text)
    {
        int myPlayerNumber = config.loggedInPlayerNumber;
        // Assumes exactly two players numbered 0 and 1. Example: logged-in player 1 makes the
        // opponent 1 - 1 = 0.
        int opponentPlayerNumber = 1 - myPlayerNumber;
        UserData me = replayManager.getUserDataByPlayerNumber(myPlayerNumber);
        UserData opponent = replayManager.getUserDataByPlayerNumber(opponentPlayerNumber);
        int myMoonsters = replayManager.currentState.moonsterScores[myPlayerNumber];
        int opponentMoonsters = replayManager.currentState.moonsterScores[opponentPlayerNumber];
        int myWins = replayManager.getMatchScoreByPlayerNumber(myPlayerNumber);
        int opponentWins = replayManager.getMatchScoreByPlayerNumber(opponentPlayerNumber);

        // Adds the match just won to the local player's count. Example: a stored score of 2 is
        // shown as 3 after a win.
        if (config.winnerPlayerNumber == config.loggedInPlayerNumber)
            myWins++;

        return text.Replace("<myName>", me.firstName)
                   .Replace("<opponentName>", opponent.firstName)
                   .Replace("<myGems>", myMoonsters.ToString())
                   .Replace("<opponentGems>", opponentMoonsters.ToString())
                   .Replace("<myWins>", myWins.ToString())
                   .Replace("<opponentWins>", opponentWins.ToString());
    }

    // Generates a dictionary with share parameters for Facebook SDK
    public virtual Dictionary<string, object> calcWinShareParams(string keyName)
    {
        JSONClass shareDataObj = calcWinShareData();
        UserData opponent = replayManager.getUserDataByPlayerNumber(1-config.loggedInPlayerNumber);
        string title = parseShareText(shareDataObj["title"].Value);
        string caption = parseShareText(shareDataObj["caption"].Value);
        
        Dictionary<string, object> shareParams = new Dictionary<string, object>();
        shareParams.Add("link", config.economySettings["viralLink"].Value);

        // A configured linkName or linkCaption overrides the per-result title and caption.
        if (string.IsNullOrEmpty(linkName) == false)
            shareParams.Add("name", linkName);
        else
            shareParams.Add("name", title);
       
        if (string.IsNullOrEmpty(linkCaption) == false)
            shareParams.Add("caption", linkCaption);
        else
            shareParams.Add("caption", caption);

        // "auto" means no screenshot was uploaded, so the stock image chosen from the share data
        // is used instead.
        if (keyName == "auto")
            keyName = shareDataObj["keyName"].Value;

        shareParams.Add("picture", "https://screenshots.example/" + keyName);

        // Track and post to opponent if it's a FB friend
        if (((FacebookConnector) FindObjectOfType(typeof(FacebookConnector))).isFriend(opponent.fbUserId))
            shareParams.Add("friends", new UnityScript.Lang.Array(new object[] { opponent.fbUserId }));

        Debug.Log("shareParams = " + "link: " + shareParams["link"] + "; " + "name: " + shareParams["name"] + "; " + "caption: " + shareParams["caption"] + "; " + "picture: " + shareParams["picture"] + "; " + ((shareParams.ContainsKey("friends") == false) ? string.Empty : "friends: " + shareParams["friends"] + ";"));
        return shareParams;
    }

    // Generates a dictionary with the share paramaters for a share form scratch, meant to be used after gifts and other non-"Win"
    public virtual Dictionary<string, object> getGeneralShareParams()
    {
        Dictionary<string, object> shareParams = new Dictionary<string, object>();
        shareParams.Add("link", config.economySettings["appLink"].Value);
        return shareParams;
    }

    // Do the actual sharing through the SDK
    public virtual void actualShare(string keyName)
    {
        Dictionary<string, object> shareParams = null;

        if (keyName == "general")
            shareParams = getGeneralShareParams();
        else
            shareParams = calcWinShareParams(keyName);
    
        FacebookAndroid.showFacebookShareDialog(shareParams);
    }

    // Callback when successfully sharing, it does things such as deactivate share button, claiming share bonus etc..
    public virtual void onShareCompleted(string result)
    {
        // The spinner is hidden for every result. The button and the reward only change when the
        // result is "post".
        shareSpinner.SetActive(false);

        if (result == "post")
        {
            GameObject shareButton = GameObject.Find("ShareButton");

            if (shareButton)
                shareButton.SetActive(false);

            if (config.pendingReward != 0)
            {
                UserProfileBar userProfileBar = (UserProfileBar) FindObjectOfType(typeof(UserProfileBar));
                if (userProfileBar)
                    userProfileBar.animateCurrency(config.pendingReward);
                else
                    CurrencyManager.award(config.pendingReward);

                // Cleared after crediting so the same reward is not granted again.
                config.pendingReward = 0;
            }
        }
    }
}
