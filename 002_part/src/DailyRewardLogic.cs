/*
 * Runs a daily reward screen by reading reward amounts, sprite names and chances from the Config's
 * economy settings. When the level loads, it builds one rolling item per reward under the
 * RollingContent node. On a "spin" event it picks a winner by weighted random draw and asks the
 * SlotMachine to spin to it. Coins and the analytics event follow only after "spinComplete", and
 * with no Config in the scene a tutorial level is requested instead.
 */
using UnityEngine;
using System;
using SimpleJSON;
public class DailyRewardLogic : MonoBehaviour {	
	public bool spinned = false;
	private tk2dBaseSprite header;
	private PowerupManager powerupManager;
	private SlotMachine slotMachine;
	int[] rewardAmounts;
	string[] rewardImages;
	float[] rewardChances;
	
	public void Start () {
		header = GameObject.Find("Header").GetComponent(typeof(tk2dBaseSprite)) as tk2dBaseSprite;
		setHeaderSize();
		
		// Without a Config the economy data is missing, so a level named "Tutorial" plus the
		// Loader pref is requested, e.g. Loader 2 gives "Tutorial2"; slotMachine and the spin
		// subscription are then never set.
		if((Config) FindObjectOfType(typeof(Config)) == null)
			EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Tutorial" + PlayerPrefs.GetInt("Loader")));
		else
		{
			slotMachine = FindObjectOfType(typeof(SlotMachine)) as SlotMachine;
			EventManager.subscribe("spin", spin, this);
		}
	}
	
	public void Update () {
		
	}
	
	public void setupRollingContent() {
		JSONNode economySettings = (FindObjectOfType(typeof(Config)) as Config).economySettings; 
        
		int i;
		// The count comes from rewardAmounts alone, so rewardImages and rewardChances need at
		// least as many entries at matching indexes.
		int rewardCount = economySettings["rewardAmounts"].AsArray.Count;
		
		rewardAmounts = new int[rewardCount];
		rewardImages = new string[rewardCount];
		rewardChances = new float[rewardCount];
		
		for(i = 0; i < rewardCount; i++)
		{
			rewardAmounts[i] = economySettings["rewardAmounts"].AsArray[i].AsInt;
			rewardImages[i] = economySettings["rewardImages"].AsArray[i];
			rewardChances[i] = economySettings["rewardChances"].AsArray[i].AsFloat;
		}
	}
	
	void OnLevelWasLoaded() {
		GameObject itemGO = null;
		tk2dSprite sprite = null;
		tk2dTextMesh text = null;
		
		// The arrays are filled here, so randomizeReward and spin depend on this having run first.
		setupRollingContent();
		
		for(int i = 0; i < rewardAmounts.Length; i++)
		{
			itemGO = Instantiate(Resources.Load("RollingContentItem") as GameObject) as GameObject;
			itemGO.name = "reward_" + i;
			itemGO.transform.parent = GameObject.Find("tk2dCamera/TopMiddle/RollingContent").transform;
			// Items stack 270 units apart starting at 270, e.g. index 2 sits at y 810.
			itemGO.transform.localPosition = new Vector3(20, 270 * (i + 1), 0);

			
			sprite = itemGO.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
			sprite.SetSprite("reward_" + rewardImages[i].ToString());
			
			text = itemGO.transform.GetComponentInChildren(typeof(tk2dTextMesh)) as tk2dTextMesh;
			text.text = rewardAmounts[i].ToString();
			text.Commit();
		}
	} 
	
	public int randomizeReward()
	{
		// Cumulative pick: with chances 0.5, 0.3, 0.2 and a draw of 0.7, the running sum first
		// reaches 0.7 at 0.8, so index 1 wins; if all chances add up to less than the draw, the
		// exception below is thrown.
		float percentile = UnityEngine.Random.Range(0, 1f);
        
		int i = 0;
		float accumulatedfrequency = 0;
		foreach (float chance in rewardChances) {
			accumulatedfrequency += chance;
 
			if (accumulatedfrequency >= percentile)
				return i;
			i += 1;
		}
		throw new Exception("percentile " + percentile + " greater than total accumulatedfrequency");
	}
	
	public void spin () {
		spinned = true;
		FlowManager.sendStateChangeEvent("leaving", "DailyReward", FlowManager.getScreenPhase() );
		FlowManager.sendStateChangeEvent("entering", "DailyReward:spinned", FlowManager.getScreenPhase() );
		
		int winnerIdx = randomizeReward();
		Debug.Log("Selected daily reward is " + winnerIdx);
		slotMachine.updateRepeatedItemPosition();
		// The award waits until the slot machine reports spinComplete, with winnerIdx captured by
		// the closure.
		EventManager.subscribe("spinComplete", delegate() {
			EventManager.trigger("coinsAward", (float)rewardAmounts[winnerIdx]);
			AnalyticsWrapper.sendEvent("dailyReward", (float)rewardAmounts[winnerIdx]);
		}, this);
		slotMachine.spin("reward_" + winnerIdx.ToString());
	}

	public void setHeaderSize()
	{
		float dw, dh;
		
		float nativeWidth =((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionWidth;
		float nativeHeight =((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).nativeResolutionHeight;
		
		float targetWidth = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.x;
		float targetHeight = ((tk2dCamera)Camera.main.GetComponent(typeof(tk2dCamera))).TargetResolution.y;
		
		// Taller than 2:3 resets the header to the native width; otherwise it grows by dw, e.g.
		// native 640x960 with target 1024x768 gives dh = 1024*960/768 = 1280 and dw = 1280 - 640 =
		// 640.
		if(targetHeight/targetWidth > 1.5f)
		{
			dw = targetHeight*nativeWidth/targetWidth;
			dh = dw - nativeHeight;
			
			Vector3 headerSize = header.visibleSize;
			headerSize.x = nativeWidth;
			header.visibleSize = headerSize;
		}
		else
		{
			dh = targetWidth*nativeHeight/targetHeight;
			dw = dh - nativeWidth;
			
			Vector3 headerSize = header.visibleSize;
			headerSize.x += dw;
			header.visibleSize = headerSize;
		}
	} 
}
