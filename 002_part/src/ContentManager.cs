/*
 * Keeps the configurable content items (powerups, perks, features) as one static JSON array and
 * answers unlock, lookup, iteration and unlock requests against it. Awake subscribes a handler
 * that stores the array from the "gotSettingsFromServer" event, so the static queries need that
 * event to have fired before they run. On turn start and when the powerup overlay closes, it
 * spawns one-time coach explainers and records each one shown in PlayerPrefs. Unlocking marks the
 * cached item, relays the unlock to the server through WebViewObject and triggers a per-item
 * "unlockItemSuccess" event.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public class ContentManager : MonoBehaviour {
	
	//contains all the powerups/perks/features that are configurable and should be unlocked by some means.
	[System.NonSerialized] 
	static JSONArray _contentItems;
		
	public ContentManager() {
	}
			
	public virtual void Awake()
	{
		// Config is looked up when the event fires, not in Awake, and its economySettings
		// "contentExposureItems" array becomes the item list.
		EventManager.subscribe("gotSettingsFromServer", new CallableHandler(new System.Action(delegate() {
			JSONClass economySettings = ((Config) FindObjectOfType(typeof(Config))).economySettings;
			
			ContentManager.setContentItems(economySettings["contentExposureItems"].AsArray);
		})), this);
		
		EventManager.subscribe("turnStart", new CallableHandler(new System.Action(onTurnStart)), this);
		EventManager.subscribe("powerupSelectedDone", new CallableHandler(new System.Action(onHideOverlay)), this);		
	}
		
	public virtual void Update()
	{
	}
	
	public virtual void onTurnStart()
	{
		//show basic powerup explainer at the very beginning
		if(!PlayerPrefs.HasKey("powerups_explained")) {
			// The flag is stored only when a coach was actually spawned, so a failed spawn is
			// retried on the next turn start.
			MoonsterCoach explainer = CoachManager.spawnCoach("PowerupChapters/inTurn/general");
			if(explainer) PlayerPrefs.SetString("powerups_explained", "true");
		}
	}
	
	public virtual void onHideOverlay()
	{
		// Captured by the delegate below; once one coach spawns, later items are still visited but
		// skipped, so each overlay close shows at most one explainer.
		bool explainerTriggerd = false; //only trigger a single explainer at a time
		// Passing false visits only items whose isUnlocked is true.
		ContentManager.iterateItems(false, new CallableHandler(new System.Action<JSONClass>(delegate (JSONClass contentItem) {
			string itemId = contentItem["id"].Value;
				
			//if it's never been explained show the explainer
			if(!explainerTriggerd 
			&& itemId.StartsWith("powerup_")
			&& !PlayerPrefs.HasKey(itemId+"_explained")) {
				// For example, id "powerup_Thief" gives the coach "PowerupChapters/inTurn/Thief".
				string coachName = "PowerupChapters/inTurn/"+itemId.Replace("powerup_", string.Empty);
				MoonsterCoach explainer = CoachManager.spawnCoach(coachName);
				if(explainer) {
					PlayerPrefs.SetString(itemId+"_explained", "true");
					explainerTriggerd = true;
					
					// The Thief explainer is pointed at a Thief collectible in play; setTarget
					// runs for each match, so with several the last one found is the target.
					if(itemId == "powerup_Thief") {
						foreach(CollectiblePowerup powerupInPlay in CollectiblePowerup.getAllInstances()) {
							if(powerupInPlay.powerupType == PowerupTypes.Thief) explainer.setTarget(powerupInPlay.gameObject);
						}
					}
				}
			}
		})));
	}
	
	public static void setContentItems (JSONArray contentItems) {
		_contentItems = contentItems;
		Debug.Log(_contentItems);
	}
	public static JSONArray getAllItems () {
		return _contentItems;
	}
	
	public static bool isContentItemUnlocked (string contentItemId) {
		JSONClass item = getContentItem(contentItemId);
		// An id that is not in the list gives false, after getContentItem logs it.
		return item != null ? item["isUnlocked"].AsBool : false;
	}
	
	public static bool isContentItemUnlockedAtLevel (string contentItemId, int levelNumber) {
		JSONClass item = getContentItem(contentItemId);
		// Only compares levels and ignores isUnlocked; with unlocksAtLevel 5, level 5 gives true
		// and level 4 gives false.
		return item != null ? item["unlocksAtLevel"].AsInt <= levelNumber : false;
	}
		
	public static JSONClass getContentItem (string contentItemId) {
		JSONClass itemFound = null;
		// The loop does not stop at a match, so with duplicate ids the last match in array order
		// is returned.
		foreach(JSONClass contentItem in _contentItems) {
			if(contentItem["id"].Value == contentItemId) {itemFound=contentItem;}
		}
		if(itemFound != null) return itemFound;
		Debug.Log("Trying to fetch contentItem with id "+contentItemId+", that does not exist");
		return null;
	}
	
	public static string getContentItemTitle (object contentItemId) {
		// Non-string ids are converted with the Boo runtime's coercion before lookup.
		string id = contentItemId is string ? (string)contentItemId : (string)Boo.Lang.Runtime.RuntimeServices.Coerce(contentItemId, typeof(string));
		JSONClass item = getContentItem(id);
		return item["title"];
	}
	
	public static void iterateItems(bool includeLocked, System.Delegate iterator) {
		// Wraps the delegate so the ICallable overload below does the work.
		iterateItems(includeLocked, new CallableHandler(iterator));
	}
	
	public static void iterateItems(bool includeLocked, Boo.Lang.ICallable iterator) {
		// Each item is passed as the single argument; CallableHandler coerces it to the delegate's
		// parameter type.
		foreach(JSONClass contentItem in _contentItems) if(includeLocked || contentItem["isUnlocked"].AsBool) iterator.Call(new object[] { contentItem });
	}
	
	public static List<PowerupTypes> getAllCollectiblePowerupItems(bool includeLocked) {
		List<PowerupTypes> collectiblePowerupTypes = new List<PowerupTypes>();
		string powerupName = null;
		foreach(JSONClass contentItem in _contentItems) {
			if(contentItem["id"].Value.StartsWith("powerup_")) {
			  // Split keeps only the segment between the first and second underscore, so
			  // "powerup_Thief" gives "Thief".
			  powerupName = contentItem["id"].Value.Split('_')[1];//everything after _
			  // Only items flagged includeInShuffle count as collectible.
			  if(contentItem["includeInShuffle"].AsBool) {
				  if(includeLocked || contentItem["isUnlocked"].AsBool) collectiblePowerupTypes.Add(PowerupManager.getPowerupTypeByName(powerupName));
			  }
			}
		}
		return collectiblePowerupTypes;
	}
	
	/// <summary>
	/// Always returns false; the outcome is reported through "unlockItemFail" or the per-item
	/// success event, and for a paid unlock it arrives later in the payment callback.
	/// </summary>
	public static bool attemptToUnlockItem(string contentItemId, bool userInitiated) {
		JSONClass item = getContentItem(contentItemId);
		
		if (!item["isUnlocked"].AsBool){
			if(userInitiated) {
				// Charges the item's price with a reason of "contentUnlock:" plus the id; only a
				// successful payment unlocks.
				CurrencyManager.pay(item["price"].AsInt, "contentUnlock:" + contentItemId, delegate (object success) {
					if (Boo.Lang.Runtime.RuntimeServices.ToBool(success)) 
						unlockItem(item, userInitiated);
					else
						EventManager.trigger("unlockItemFail");					
					
				});	
			} else {
				// Unlocks that the user did not start skip payment entirely.
				unlockItem(item, userInitiated);
			}
		}
		else {
			// Unlocking an already unlocked item logs an error and fires the failure event
			// instead.
			Debug.LogError("Trying to unlock contentItem with id "+contentItemId+", that is allready unlocked!");
			EventManager.trigger("unlockItemFail");
		}
		return false;
	}
	
	public static void unlockItem(JSONClass contentItem, bool userInitiated) {
		JSONClass itemObject = new JSONClass();
		// Changes the cached item in place, so isContentItemUnlocked and iterateItems see the
		// unlock at once, without waiting for the server.
		contentItem["isUnlocked"] = new JSONData(true);
		itemObject["what"] = new JSONData("unlockContentItem");
		itemObject["sendReliably"] = new JSONData(true);
		itemObject["contentItemId"] = contentItem["id"];
		WebViewObject.send("relayToServer", itemObject);
		
		// The topic carries the id, e.g. "unlockItemSuccesspowerup_Thief", with userInitiated as
		// its one argument.
		EventManager.trigger("unlockItemSuccess" + contentItem["id"].Value, new UnityScript.Lang.Array(new object[] { userInitiated }));
		
		if(contentItem.HasKey("allowArena")) {
			Debug.Log("Unlocked "+contentItem["id"].Value+", setting recentlyUnlockedArena to "+contentItem["allowArena"].Value);
			// An allowArena value of "3" stores "Level3".
			PlayerPrefs.SetString("recentlyUnlockedArena", "Level" + contentItem["allowArena"].Value);
		}
	}
	
	public static int getXpPerLevel (int levelNumber) {		
		// Returned when no item qualifies.
		int xpPerLevelFound = 10000;
		foreach(JSONClass contentItem in _contentItems) {
			// Strict less-than; the last qualifying item in array order with a positive xpPerLevel
			// wins. With items at level 1 (xp 100) and level 4 (xp 200), level 5 gives 200 and
			// level 4 gives 100.
			if(contentItem["unlocksAtLevel"].AsInt < levelNumber) {				
				if(contentItem["xpPerLevel"].AsInt > 0) xpPerLevelFound = contentItem["xpPerLevel"].AsInt;
			}
		}
		return xpPerLevelFound;
	}
	
	public static bool isSpinAgainActive () {
		List<PowerupTypes> unlockedCollectiblePowerups = getAllCollectiblePowerupItems(false);		
		Config cfgObject = FindObjectOfType(typeof(Config)) as Config;
		// Counts unlocked shuffle powerups against the Config threshold.
		return unlockedCollectiblePowerups.Count >= cfgObject.NumberOfCollectiblePowersForSpinAgain;
	}
		
	public static bool hasItemToUnlock() {
		bool result = false;
		int currentLevel = XpManager.getCurrentLevel();
		// Includes locked items; true when any item unlocks exactly at the current level and is
		// still locked.
		iterateItems(true, new CallableHandler(new System.Action<JSONClass>(delegate (JSONClass contentItem) {
			if(contentItem["unlocksAtLevel"].AsInt == currentLevel && !contentItem["isUnlocked"].AsBool) {
				result = true;			
			}
		})));
		return result;
	}
}
