/*
 * Classifies the player as new, veteran, paying or whale and keeps a running total of purchased
 * coins. Both values are cached in static fields and written through to PlayerPrefs with an
 * immediate Save. Start promotes a long-standing new user, and the coinsPurchased event
 * reclassifies the player after each purchase.
 */
using UnityEngine;
using System;
using Boo.Lang;

[System.Serializable]
public class UserProfileManager : MonoBehaviour {
	[System.NonSerialized]
	private static string _userProfileType = "unknown";
	[System.NonSerialized]
	private static int _totalCoinsPurchased = -1;

	/// <summary>
	/// "unknown" marks the cache as unloaded. A first run with no saved key stores and returns
	/// "new".
	/// </summary>
	public static string getUserProfileType () {
		if (_userProfileType == "unknown") {
			if (PlayerPrefs.HasKey("userProfileType")) {
				_userProfileType = PlayerPrefs.GetString("userProfileType");
			} else {
				setUserProfileType("new");
			}
		}

		return _userProfileType;
	}

	public static void setUserProfileType (string value) {
		Debug.Log("Setting user profile type to " + value);
		_userProfileType = value;
		PlayerPrefs.SetString("userProfileType", _userProfileType);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// -1 marks the cache as unloaded. Without a saved key the total starts at 0 and is saved.
	/// </summary>
	public static int getTotalCoinsPurchased () {
		if (_totalCoinsPurchased == -1) {
			if (PlayerPrefs.HasKey("totalCoinsPurchased")) {
				_totalCoinsPurchased = PlayerPrefs.GetInt("totalCoinsPurchased");
			} else {
				setTotalCoinsPurchased(0);
			}
		}

		return _totalCoinsPurchased;
	}

	public static void setTotalCoinsPurchased (int value) {
		Debug.Log("Setting totalCoinsPurchased to " + value);
		_totalCoinsPurchased = value;
		PlayerPrefs.SetInt("totalCoinsPurchased", _totalCoinsPurchased);
		PlayerPrefs.Save();
	}

	public virtual void Start () {
		EventManager.subscribe("coinsPurchased", onUserPurchase, this);

		// users who haven't yet been classified as veteran or paying
		if (getUserProfileType() == "new") {
			double timeSinceStarted = AnalyticsWrapper.timeSinceStarted("firstAppLaunch", false);
			if (timeSinceStarted > 604800) {
				// More than a week since first launch: veteran
				setUserProfileType("veteran");
			}
		}
	}

	/// <summary>
	/// Uses the cumulative total, so a user who passes 150000 coins becomes "whale". Any purchase
	/// replaces "veteran" or "new".
	/// </summary>
	public virtual void onUserPurchase (int coinAmount) {
		setTotalCoinsPurchased(getTotalCoinsPurchased() + coinAmount);

        if (getTotalCoinsPurchased() > 150000) {
			setUserProfileType("whale");
		} else {
			setUserProfileType("paying");
		}
	}
}
