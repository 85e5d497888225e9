/*
 * Holds the game's tuning values as public fields, set in the Unity inspector and read by other
 * components. The object survives scene loads. Start switches replay off in pass-and-play mode and
 * then announces "configLoaded" through EventManagerProxy. applyOverrides lets another object take
 * its public field and property values from the economySettings JSON. It looks up a section by
 * key, by default the object's type name, and copies each entry onto the member of the same name.
 * It also subscribes so that the same copy runs again whenever "gotSettingsFromServer" fires.
 */
using UnityEngine;
using System;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using SimpleJSON;

public partial class Config : MonoBehaviour {

		public bool muteSounds;
		public int numberOfPlayers;
        public int loggedInPlayerNumber;
		
		public int testerId;
		
		public int winnerPlayerNumber = -1;

		public int pullsPerTurn;
		
		public int realWinThreshold;
		public int tutorialWinThreshold;
		
		public float respawnRate;
		public int jackpotChance;
		
		public float tutorialDrag;
		
		public bool showZoom;
		
		public int selectedLevel;
		
		public bool enableReplay;
		
		public bool webviewEnabled;
	
        public bool showDailyRewardInEditor;
        public bool enablePowerups;
		
		public int winningPrize;
		public int losingPrize;
		
		public bool skipTutorial;

		public bool repeatReplay;
	
		public bool modalPopupActive;
	
		public int maxParticlesPerMoonster;
	
		public int minesPerTurn;
	
		public int boostsPerTurn;
	
		public Color winnerColor;
		public string winnerName;

		public float hudSemiTransparencyAlpha;
	
		public bool showPics;
		public bool transparentPics;
	
		public float hudMargin;
	
		public bool passAndPlay;
	
		public bool localReplay;
	
		public bool suppressJs;
	
		public bool superUser;
	
		public bool tutorial;

		public bool simulatePurchase;
		public int reversePullAngleThreshold;
		public int inaccuratePullAngleThreshold;

		/// <summary>
		/// Each top-level key names a section, normally a class name, whose object maps member
		/// names to values. applyOverridesNow reads it and does nothing while it is null.
		/// </summary>
		public JSONClass economySettings;

		//Powerups
		public bool powerup_booster_active;
		/// <summary>
		/// Fields prefixed "powerup_" appear only on the powerups page of Inspector, and fields
		/// prefixed "camera_" only on its camera page, so renaming one moves it between pages.
		/// </summary>
		public int powerup_booster_percent;
	
		public bool powerup_magnet_active;
		public float powerup_magnet_distance;
	
		public bool powerup_thief_active;
		public float powerup_thief_theft_percent;
	
		public bool powerup_disableTeleports_active;

		//Camera
		public float camera_pullToZoomReduction_pre1;
		public float camera_pullToZoomReduction_post1;
		public float camera_motion_zoom;
		public float camera_motion_zoom_time;
		public float camera_screenMargins;
		public float camera_minPullToZoom;
		public float camera_autoCenterSpeed;
		public float camera_panDelay;

		public int current_tutorial_level;
		public int last_tutorial_level;

		public float camera_pullToZoomDeadZone_precent;
		public bool camera_speed_dependent_zoom;
		public float camera_speedForMaxZoom;
	
		public bool camera_enablePanning;

		//How many automatic pulls to do to open "door" during proximity warps
		public int pullsToOpenDoor;

		public bool overviewActive;
		public bool showSimpleGuide;

		public int distanceTraveledTickThreshold;

		public int maxCollectiblePowerupCount;

		public int thiefDuration;
	
		public int superJackpotDuration;
		public int superJackpotCount;

		public int superSundropDuration;
		public int multiplyDuration;
		public int multiplyByValue;

		public int xpPerLevel;

		public bool levelupPending;

		public bool timedCollectibles;

		public bool pullLimitCollectibles;
		public int pullLimitCollectiblesCount;

		public bool actionModeCollectibles;
	
		public int NumberOfCollectiblePowersForSpinAgain;

		public int maxNewGameFriendSuggestionCount;
		public int maxNewGameRandomSuggestionCount;
		public int maxNudgeSuggestionCount;
		public int maxInviteCount;

		public int pendingReward;

		//Dev settings
		public int simulatedLevel;
		
		/// <summary>
		/// Picks by the tutorial flag: with tutorial true and tutorialWinThreshold set to 3, this
		/// returns 3, otherwise it returns realWinThreshold. As a property it is not listed by
		/// Inspector, which shows fields only.
		/// </summary>
		public int winThreshold{get{
			if (tutorial){
				return tutorialWinThreshold;
			} else{
				return realWinThreshold;
			}
		}
	}
	public float durationBeforeActionTimeCompleteToStartBlinking;
	public float extraSecondsOnRedo;

	void Awake()
	{
		// Keeps this object, and so these values, alive across scene loads.
		DontDestroyOnLoad(transform.gameObject);
		// Overwrites whatever the inspector held for this flag.
		webviewEnabled = true;
	}
	
	void Start()
	{
		// Done before the event, so listeners of "configLoaded" already see replay disabled in
		// pass-and-play mode.
		if(passAndPlay)
			enableReplay = false;

		EventManagerProxy.trigger("configLoaded");
	}
	
	void Update ()
	{

	}
	
	public void applyOverrides(UnityEngine.Object instance)
	{
		// Uses the runtime class name, so a subclass reads its own section rather than its base
		// class's.
		applyOverrides(instance, instance.GetType().Name);
	}
	
	public void applyOverrides(UnityEngine.Object instance, string overridesKey)
	{
		// The instance is passed as the subscription's context. Unlike the immediate call below,
		// this runs each time new settings arrive, so values that load later replace the inspector
		// ones.
		EventManagerProxy.subscribe("gotSettingsFromServer", () => {
				applyOverridesNow(instance, overridesKey);
		}, instance);

		applyOverridesNow (instance, overridesKey);
	}
	
	public void applyOverridesNow(UnityEngine.Object instance, string overridesKey)
	{
		// Returns without change when no settings have been loaded or the key has no section.
		if(economySettings != null && economySettings.HasKey(overridesKey))
		{
			JSONClass settings = economySettings[overridesKey].AsObject;
			applyOverridesNow(instance, settings);
		}
	}

	/// <summary>
	/// Copies each setting onto the instance's public field or property of that name, converted to
	/// its type. A key with no such member is skipped.
	/// </summary>
	public void applyOverridesNow(UnityEngine.Object instance, JSONClass settings)
	{
		foreach (System.Collections.Generic.KeyValuePair<string, JSONNode> setting in settings)
		{
			// Looks up public members only. A field is preferred over a property of the same name,
			// and a read-only property is skipped.
			System.Reflection.FieldInfo field = instance.GetType().GetField(setting.Key);
			System.Reflection.PropertyInfo property = instance.GetType().GetProperty(setting.Key);
			if (field != null)
				field.SetValue(instance, settingValue(setting.Value, field.FieldType));
			else if (property != null && property.CanWrite)
				property.SetValue(instance, settingValue(setting.Value, property.PropertyType), null);
		}
	}

	/// <summary>
	/// Converts by the target type: for a float field the node "0.5" becomes 0.5f. An enum is
	/// parsed from the node's text by name, and Enum.Parse throws if the name is unknown. Any other
	/// type gets the JSONNode itself, which SetValue accepts only for members typed to hold it.
	/// </summary>
	static object settingValue(JSONNode value, Type type)
	{
		if (type == typeof(int)) return value.AsInt;
		if (type == typeof(float)) return value.AsFloat;
		if (type == typeof(bool)) return value.AsBool;
		if (type == typeof(string)) return value.Value;
		if (type.IsEnum) return Enum.Parse(type, value.Value);
		if (type == typeof(Vector3)) return value.AsVector3;
		if (type == typeof(JSONClass)) return value.AsObject;
		return value;
	}

}
