using System;
using System.Collections.Generic;
using Boo.Lang;
using SimpleJSON;
using UnityEngine;

[System.Serializable]
public class AdsManager : MonoBehaviour
{
	public bool adShowing = false;
    public bool adDisplayed = false;

    AdProviderTypes[] adProviderTypesArray = (AdProviderTypes[]) System.Enum.GetValues(typeof(AdProviderTypes));
    Dictionary<AdProviderTypes, ICallable> adProviderCallbackByType = new Dictionary<AdProviderTypes, ICallable>();
    JSONArray adProviderNameByPriority = null;

    int currentProviderIndex = -1;

	Config config;
    bool providerListInitialized = false;
    float realTimeAdRequested = -1;

    Dictionary<string, string> APP_IDS = new Dictionary<string, string>();
    bool waitForCachedChartBoostAd = false;

    public void Awake()
    {
        this.initRevMob();
        this.initChartBoost();
    }

  	public void Start()
    {
    	config = (Config) GetComponent(typeof(Config));
        adShowing = false;
        adDisplayed = false;

        // Subscribe to both, Ads Manager listen for requests to show ads and Ad Providers to know how the ad went
        EventManager.subscribe("showFullScreenAd", new CallableAction(onShowFullScreenAd), this);
        EventManager.subscribe("showFullScreenAdDisplayed", new CallableAction<AdProviderTypes>(onShowFullScreenAdDisplayed), this);
        EventManager.subscribe("showFullScreenAdFail", new CallableAction<AdProviderTypes>(onShowFullScreenAdFail), this);
        EventManager.subscribe("showFullScreenSuccess", new CallableAction<AdProviderTypes, object>(onShowFullScreenAdSuccess), this);
    }   

    public void Update()
    {
        // To initialize provider lists we need to wait first for Config to load the economy settings 
        if ((config.economySettings != null) && (!providerListInitialized))
            initProviderLists();

        // Uses real time so the 15-second timeout still runs if the game's time scale is paused
        // while an ad is up. Example: requested at 100.0s, so noShow fires on the first frame
        // after 115.0s.
        if (adShowing && (realTimeAdRequested != -1) && (Time.realtimeSinceStartup > (realTimeAdRequested + 15)))
        {
            Debug.LogWarning("Ad showing timed out");
            noShow();
        }
    }

    public virtual void initProviderLists()
    {
        providerListInitialized = true;
        // The priority list holds provider names that must match AdProviderTypes member names
        // exactly, since getProviderByIndex compares them as strings.
        adProviderNameByPriority = config.economySettings["adsProvidersByPriority"].AsArray;
        Debug.Log("adProviderNameByPriority = " + adProviderNameByPriority.ToString());

        // Only RevMob and ChartBoost are mapped to callbacks.
        adProviderCallbackByType[AdProviderTypes.RevMob] = new CallableAction(showRevMobFullScreenAd);
        adProviderCallbackByType[AdProviderTypes.ChartBoost] = new CallableAction(cacheChartBoostFullScreenAd);
    }

    public virtual void showAd()
    {
        // If the currentProviderIndex is greater or at the size of the adProviderNameByPriority array, we have tried every available provider, exit without showing one
        if (currentProviderIndex >= adProviderNameByPriority.Count)
        {
            noShow();
            return;
        }

        // Get the priority of the next provider to show
        AdProviderTypes nextProvider = getProviderByIndex(currentProviderIndex);

        // Get call method of the next provider; a name with no provider fails over to the next one
        ICallable callback;
        if (!adProviderCallbackByType.TryGetValue(nextProvider, out callback))
        {
            onShowFullScreenAdFail(nextProvider);
            return;
        }

        // Call function
        Debug.Log("showing ad for provider " + nextProvider.ToString() + " with providerIndex = " + currentProviderIndex);
        callback.Call(new object[0]);
    } 

    public virtual void noShow()
    {
        AnalyticsWrapper.sendEvent("ads:display:noShow");
        onShowFullScreenAdComplete();
    }

    public virtual void onShowFullScreenAd()
    {
        // Ignores requests while one is in progress, so the provider index and the request time
        // are not reset mid-chain.
        if (!adShowing)
        {
            adShowing = true;
            realTimeAdRequested = Time.realtimeSinceStartup;
            currentProviderIndex = 0;

            // After this call is showAd we can't make assumptions on how the ad will show, there might be other providers avaialble. Any change for example to set the
            //  volume of the sound mixer, should happen after we definitely show an ad successfully (OnShowFullScreenAdDisplayed)
            showAd();
        }
    }

    public virtual void onShowFullScreenAdDisplayed(AdProviderTypes provider)
    {
        AnalyticsWrapper.sendEvent("async:<sessionType>:ad:displayed", JSON.Parse("{\"sendToServer\": true}").AsObject);
        // Only marks that an ad appeared. The request stays open until a success event, a fail
        // event or the timeout.
        adDisplayed = true;
    }

    public virtual void onShowFullScreenAdFail(AdProviderTypes provider)
    {
        // Fail was because provider is invalid, or there was no ad for this provider, try to show next available ad with another provider
        AnalyticsWrapper.sendEvent("ads:displayByProvider:" + provider.ToString() + ":fail");
        AnalyticsWrapper.sendEvent("ads:display:fail");
        // Moves to the next provider in priority order before retrying. Once the index reaches the
        // list size, showAd ends the request through noShow. A fail after the request ended retries
        // nothing.
        if (!adShowing) return;
        currentProviderIndex++;
        showAd();
    }

    public virtual void onShowFullScreenAdSuccess(AdProviderTypes provider, object userClickedAd)
    {
        // The flag arrives boxed from the event arguments, so it is converted with Boo's
        // truthiness rules rather than cast.
        if (Boo.Lang.Runtime.RuntimeServices.ToBool(userClickedAd))
        {
            AnalyticsWrapper.sendEvent("ads:displayByProvider:" + provider.ToString() + ":finish:userClicked");
            AnalyticsWrapper.sendEvent("ads:display:finish:userClicked");
        }
        else 
        {
            AnalyticsWrapper.sendEvent("ads:displayByProvider:" + provider.ToString() + ":finish:userIgnored");
            AnalyticsWrapper.sendEvent("ads:display:finish:userIgnored");
        }

        AnalyticsWrapper.sendEvent("async:<sessionType>:ad:closed", JSON.Parse("{\"sendToServer\": true}").AsObject);
        onShowFullScreenAdComplete();
    }

    public virtual void onShowFullScreenAdComplete()
    {        
        // Resets every request field, so the timeout check is off and a later showFullScreenAd can
        // start again from the first provider.
        currentProviderIndex = -1;
        realTimeAdRequested = -1;
        adShowing = false;
        adDisplayed = false;
    }

    // Converts an index to a provider (ex. if RevMob has priority 1, index 0 will return RevMob)
    public virtual AdProviderTypes getProviderByIndex(int index)
    {
        string providerName = adProviderNameByPriority[index];
        Debug.Log("getProviderByIndex, providerName = " + providerName);

        foreach (AdProviderTypes provider in adProviderTypesArray)
        {
            Debug.Log("getProviderByIndex, provider.ToString() = " + provider.ToString());
            // Matching is by exact, case-sensitive enum name.
            if (provider.ToString() == providerName)
            {
                Debug.Log("getProviderByIndex, found provider = " + provider.ToString());
                return provider;
            }
        }

        Debug.LogError("Can't find any provider with the name " + providerName);
        // Returned when no enum name matches the configured entry.
        return AdProviderTypes.None;
    }

    //================================================================================================================
    // RevMob
    //================================================================================================================

    public virtual void initRevMob()
    {
        APP_IDS["Android"] = "REVMOB_ANDROID_APP_ID";
        APP_IDS["IOS"] = "REVMOB_IOS_APP_ID";
	}

	// Wild only needs to send the request, SDK handles everything else, all the callbacks below are called by RevMobAndroidAdDelegate
	public virtual void showRevMobFullScreenAd()
	{
	}

	public virtual void AdDisplayed(string adUnitType)
	{
        EventManager.trigger("showFullScreenAdDisplayed", new UnityScript.Lang.Array(new object[] { AdProviderTypes.RevMob }));
	}

	// Important: Called when the ad is NOT presented, we must proceed with the execution
	public virtual void AdDidFail(string adUnitType)
	{
        EventManager.trigger("showFullScreenAdFail", new UnityScript.Lang.Array(new object[] { AdProviderTypes.RevMob }));
	}

	public virtual void UserClickedInTheAd(string adUnitType)  
	{
        EventManager.trigger("showFullScreenSuccess", new UnityScript.Lang.Array(new object[] { AdProviderTypes.RevMob, true }));
	}

	// This should be called after DidDisplayAd if the user had the chance to skip
	public virtual void UserClosedTheAd(string adUnitType)	
	{
        EventManager.trigger("showFullScreenSuccess", new UnityScript.Lang.Array(new object[] { AdProviderTypes.RevMob, false }));
	}

	//================================================================================================================
	// ChartBoost
	//================================================================================================================

    public virtual void initChartBoost()
    {
    }

    // This is called when ad intersitial is requested, so it can be cached by Chartboost server
    public virtual void cacheChartBoostFullScreenAd()
    {
    }

    public virtual void showChartBoostFullScreenAd()
    {
    }

    //----------------------------------------------------------------------------------------------------
    // Delegates
    //----------------------------------------------------------------------------------------------------

	public virtual void didFailToLoadInterstitialEvent(string location)
	{
        Debug.Log("didFailToLoadInterstitialEvent");
        EventManager.trigger("showFullScreenAdFail", new UnityScript.Lang.Array(new object[] { AdProviderTypes.ChartBoost }));
	}

	public virtual void didCloseInterstitialEvent(string location)
	{
        Debug.Log("didCloseInterstitialEvent");
        EventManager.trigger("showFullScreenSuccess", new UnityScript.Lang.Array(new object[] { AdProviderTypes.ChartBoost, false }));
	}
	
	public virtual void didClickInterstitialEvent(string location)
	{
        Debug.Log("didClickInterstitialEvent");
        EventManager.trigger("showFullScreenSuccess", new UnityScript.Lang.Array(new object[] { AdProviderTypes.ChartBoost, true }));
	}

	public virtual void didFinishInterstitialEvent(string reason)
	{
        Debug.Log("didFinishInterstitialEvent: reason = " + reason);
		bool userClicked = false;

		// Only the reason "click" counts as a user click. Any other reason is reported as ignored.
		if (reason == "click")
			userClicked = true;

        EventManager.trigger("showFullScreenSuccess", new UnityScript.Lang.Array(new object[] { AdProviderTypes.ChartBoost, userClicked }));
	}
}
