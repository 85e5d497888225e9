/*
 * Lays out a horizontal strip of content items from ContentManager data, adds a final "coming
 * soon" placeholder, and starts the scroll area at the first item that is still locked. Update
 * watches the scroll value while the pointer is released. Once the value has stayed unchanged for
 * noScrollingFramesThreshold frames, the strip snaps to the nearest item. The first scroll to
 * finish during an unfinished level-up either auto-unlocks the item at currentItemIndex or hands
 * control back to LevelUpScreen. The two classes coordinate through LevelUpScreen's isLevelingUp,
 * autoUnlockCompleted and goingToAutoUnlock flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Holoville.HOTween;

[System.Serializable]
public class ContentExposurePanel : MonoBehaviour {
	public int itemCount = 0;
	public int currentItemIndex = 0;
	/// <summary>
	/// Number of Update calls with the pointer released and an unchanged scroll value before
	/// scrolling counts as stopped.
	/// </summary>
	public int noScrollingFramesThreshold;
	/// <summary>
	/// Seconds onScrollComplete waits before it unlocks the next item during a level-up.
	/// </summary>
	public float delayBeforeAutoUnlock;
	public LevelUpScreen levelUpScreen;
	public AudioClip scrollCompleteLockSound;
	public AudioClip scrollCompleteUnlockSound;


	private tk2dUIScrollableArea scroll;
	private ContentExposureItem[] items;
	private bool isScrolling = false;
	private float lastScrollValue = 0f;
	/// <summary>
	/// Reset only by onScroll; Update never clears it when the value moves, it only records the new
	/// value.
	/// </summary>
	private int framesNotScrolling = 0;
	/// <summary>
	/// True between OnDown and OnUp; while set, Update counts no still frames, so holding the strip
	/// still never triggers a snap.
	/// </summary>
	private bool scrollBottonDown = false;
	private Tweener tween;
	private Config config;
	/// <summary>
	/// Latch that lets onScrollComplete's body run at most once for this panel's lifetime.
	/// </summary>
	private bool isReady = false;

	public virtual void Start(){//Enter
		AnalyticsWrapper.sendEvent("ContentExposure:enter", (JSON.Parse("{\"sendToMixpanel\": true, \"sendToServer\": true}")).AsObject);
		levelUpScreen = GameObject.FindObjectOfType(typeof(LevelUpScreen)) as LevelUpScreen;
		scroll = this.transform.parent.GetComponent(typeof(tk2dUIScrollableArea)) as tk2dUIScrollableArea;
		config = GameObject.FindObjectOfType(typeof(Config)) as Config;
		// populate must run before scrollTo, because scrollTo reads items[0] and ContentLength,
		// and populate sets currentItemIndex.
		populate();
		scrollTo(currentItemIndex, false);

		// Any scroll movement marks scrolling and restarts the still-frame count.
		scroll.OnScroll += delegate(tk2dUIScrollableArea scrollArea) { onScroll(); };
		scroll.backgroundUIItem.OnUp += onScrollButtonUp;
		scroll.backgroundUIItem.OnDown += onScrollButtonDown;
		
		EventManager.subscribe ("unlockItemFail",enableScroll,this);
		EventManager.subscribe ("coachDone",afterCoach,this);
	}
	
	public virtual void Update(){
		if(isScrolling && !scrollBottonDown){
			if(lastScrollValue == scroll.Value)
				framesNotScrolling ++;
			else
				lastScrollValue = scroll.Value;
		}
		// Example: with a threshold of 5, five still frames end scrolling and trigger a snap.
		if(isScrolling && framesNotScrolling >= noScrollingFramesThreshold)
		{
			isScrolling = false;
			onScrollingStoped();
		}
	}
	
	/// <summary>
	/// Item i sits at the summed width plus offsetX of the items before it. For example, width 300
	/// and offsetX 20 place items at 0, 320 and 640.
	/// </summary>
	public virtual void populate(){
		JSONArray jsonItems = ContentManager.getAllItems();
		itemCount = jsonItems.Count;

		// The extra slot at index itemCount holds the placeholder.
		items = new ContentExposureItem[itemCount+1];//Add comming soon item

		ContentExposureItem item = null;
		float nextItemPositionOffset = 0;
		for(int i=0; i < itemCount; i++)
		{
			item = (Instantiate(Resources.Load("ContentExposureItem") as GameObject) as GameObject).GetComponent(typeof(ContentExposureItem)) as ContentExposureItem;
			item.transform.parent = this.transform;
			// Zeroing first leaves y and z at 0, so only x carries the layout offset.
			item.transform.localPosition = Vector3.zero;
			item.transform.localPosition = new Vector3(nextItemPositionOffset, item.transform.localPosition.y, item.transform.localPosition.z);
			nextItemPositionOffset += item.background.visibleSize.x + item.offsetX;
			item.index = i;
			item.itemType = jsonItems[i]["itemType"];
			item.title = jsonItems[i]["title"];
			item.subtitle = jsonItems[i]["subtitle"];
			item.isUnlocked = jsonItems[i]["isUnlocked"].AsBool;
			item.unlocksAtLevel = jsonItems[i]["unlocksAtLevel"].AsInt;
			item.spriteName = jsonItems[i]["spriteName"];
			item.itemId = jsonItems[i]["id"];
			item.price = jsonItems[i]["price"].AsFloat;
			item.gameObject.name = "ContentItem"+i;
			if(item.isUnlocked)
			{
				// Each unlocked item moves currentItemIndex to the slot after it, so after the
				// loop it points one past the last unlocked item; if every item is unlocked it
				// equals itemCount, the placeholder slot.
				if(currentItemIndex < itemCount)
					currentItemIndex = item.index+1;
			}
			items[i] = item;
		}
		addComingSoonItem();
		// Measured after the placeholder is added, plus an offsetX margin on each side taken from
		// the last loop item.
		scroll.ContentLength = scroll.MeasureContentLength()+item.offsetX*2;
	}
	
	public virtual void addComingSoonItem(){
		float unlocksAtLevel = float.PositiveInfinity;
		ContentExposureItem lastItem = items[itemCount-1];
		ContentExposureItem item = null;
		item = (Instantiate(Resources.Load("ContentExposureItem") as GameObject) as GameObject).GetComponent(typeof(ContentExposureItem)) as ContentExposureItem;
		item.transform.parent = this.transform;
		item.transform.localPosition = Vector3.zero;
		// The placeholder is placed one stride after the last real item, and its index is
		// itemCount.
		item.transform.localPosition = new Vector3(lastItem.transform.localPosition.x + item.background.visibleSize.x + item.offsetX, item.transform.localPosition.y, item.transform.localPosition.z);
		item.index = lastItem.index+1;
		item.title = "MORE FUN COMING SOON!";
		item.subtitle = string.Empty;
		item.isUnlocked = false;
		item.itemId = "comingSoon";
		item.itemType = "GAME CHANGER";
		item.gameObject.name = "ContentItem"+item.index;
		item.unlocksAtLevel = (int)unlocksAtLevel;
		items[itemCount] = item;
	}
	
	/// <summary>
	/// The target x is -index × stride, clamped to [-ContentLength, 0]; for example, a stride of
	/// 320 and index 2 give -640. Without animation, onScrollComplete is started directly.
	/// </summary>
	public virtual void scrollTo(int index, bool animate){
		float scrollX = (index)*(items[0].background.visibleSize.x+items[0].offsetX);
		scrollX *= -1;//Move oposite this of the object in scroll

		Vector3 newScrollPosition = scroll.contentContainer.transform.localPosition;
		scrollX = Mathf.Clamp(scrollX, scroll.ContentLength*-1, 0);

		if(animate)
		{
			newScrollPosition.x = scrollX;
			tween = HOTween.To(scroll.contentContainer.transform, 0.2f ,new TweenParms().Prop ("localPosition", newScrollPosition).OnComplete( delegate() {onScrollComplete();})); 
		}
		else
		{
			scroll.contentContainer.transform.localPosition = new Vector3(scrollX, scroll.contentContainer.transform.localPosition.y, scroll.contentContainer.transform.localPosition.z);
			StartCoroutine(onScrollComplete());
		}
	}
	
	public virtual void onScroll(){
		isScrolling = true;
		framesNotScrolling = 0;
	}
	
	public virtual void onScrollingStoped(){
		// Rounds the position to the nearest item; for example, x = -700 with a stride of 320
		// gives 2.1875, which rounds to 2.
		int nextItemIndex = (int)Mathf.Round(-scroll.contentContainer.transform.localPosition.x/(items[0].background.visibleSize.x+items[0].offsetX));
		AnalyticsWrapper.sendEvent("ContentExposure:userScroll", (JSON.Parse("{\"sendToMixpanel\": true, \"sendToServer\": true, \"scrolledTo\": "+items[nextItemIndex].itemId+"}")).AsObject);
		
		scrollTo(nextItemIndex, true);
	}
	
	public virtual IEnumerator onScrollComplete(){
		if(!isReady)//To avoid sending 2 signals when animate = false
		{
			isReady = true;
			// Acts only mid level-up and before any unlock has completed; otherwise nothing
			// happens.
			if(levelUpScreen.isLevelingUp && !levelUpScreen.autoUnlockCompleted)
			{
				if(ContentManager.hasItemToUnlock())
				{
					yield return new WaitForSeconds(delayBeforeAutoUnlock);
					items[currentItemIndex].unlock(false);
					AudioSource.PlayClipAtPoint(scrollCompleteLockSound, Camera.mainCamera.transform.position);
				}
				else
				{
					if(config.tutorial)
						levelUpScreen.enableButtons();
					else
					{
						AudioSource.PlayClipAtPoint(scrollCompleteUnlockSound, Camera.mainCamera.transform.position);
						SuggestionLogic.setupSuggestionPanel();
					}
				}
			}
		}
	}
	
	public virtual void onScrollButtonDown(){
		scrollBottonDown = true;
		// Killing the snap tween on press lets the user's drag take over.
		if(tween != null)
			tween.Kill();
	}

	public virtual void onScrollButtonUp(){
		scrollBottonDown = false;
	}

	public virtual void disableScroll(){
		scroll.backgroundUIItem.collider.enabled = false;
	}
	
	public virtual void enableScroll(){
		scroll.backgroundUIItem.collider.enabled = true;
	}
	
	public virtual bool isNextUnlock(int index){
		return (currentItemIndex == index);
	}

	/// <summary>
	/// The id is read before the increment, so the event and the coach refer to the item just
	/// unlocked. The flags stop onScrollComplete from auto-unlocking again.
	/// </summary>
	public virtual void onUnlockComplete(bool userInitiated){
		string itemId = items[currentItemIndex].itemId;
		AnalyticsWrapper.sendEvent("ContentExposure:unlock", (JSON.Parse("{\"sendToMixpanel\": true, \"sendToServer\": true, \"recurringEvent\": true, \"userInitiated\": "+userInitiated+", \"itemId\": "+itemId+"}")).AsObject);
		levelUpScreen.autoUnlockCompleted = true;
		levelUpScreen.goingToAutoUnlock = false;
		currentItemIndex ++;
		// Only a real item is told it is next; the placeholder slot is skipped.
		if(currentItemIndex < itemCount)
			items[currentItemIndex].updateNextUnlock();
		enableScroll();

		// Show powerup coach if available
		string shortId = itemId.Replace("powerup_", string.Empty);
		// When no coach spawns, afterCoach runs now; otherwise the "coachDone" subscription from
		// Start calls it later.
		if(!CoachManager.spawnCoach("PowerupChapters/inContentExposure/" + shortId))
		{
			afterCoach();
		}
	}

	/// <summary>
	/// Outside tutorial and level-up, this does nothing.
	/// </summary>
	public virtual void afterCoach(){
		if(config.tutorial) {
			levelUpScreen.enableButtons();
		} else if(levelUpScreen.isLevelingUp) {
			SuggestionLogic.setupSuggestionPanel();
		}
	}
}
