/*
 * Drives the profile bar that shows coins, won gems, XP percentage and level, reading stored
 * values from XpManager and CurrencyManager. Start wires labels and sprites by scene object name,
 * subscribes to EventManager events and calls setup for a static first draw. The animate methods
 * tween public fields such as currentXp, wonGems and currency with HOTween, and Update copies
 * those fields into the labels while a matching flag is set. Each animation commits its amount to
 * the managers only in its completion callback, so stored values stay behind the display until the
 * tween ends.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

[System.Serializable]
public class UserProfileBar : MonoBehaviour {
	public float animationTime;
	public int currentXp;
	public int wonGems;
	public int currency;
	public AudioClip xpSound;
	public AudioClip wonGemsSound;

	Config config;
	tk2dBaseSprite bar;
	tk2dTextMesh coinsLabel;
	tk2dTextMesh rankLabel;
	tk2dTextMesh xpLabel;
	tk2dTextMesh levelLabel;
	tk2dBaseSprite xpBar;
	tk2dBaseSprite xpFiller;
	Tweener activeFillerAnimation;
	Tweener activeXpAnimation;
	Tweener activeRaysAnimation;
	Tweener activeXpRaysAnimation;
	Tweener activeWonGemsAnimation;
	Tweener activeCurrencyAnimation;
	ComparisonScreen comparisonScreen;
	bool animateXp;
	bool animatingWonGems;
	bool animateCoins;
	tk2dBaseSprite xpRays;
	tk2dBaseSprite coinsRays;
	tk2dBaseSprite rankRays;
	int gemsToAdd;
	ReplayManager replayManager;

	/// <summary>
	/// Returns at once without a Config. In tutorial scenes other than LevelUp, the bar destroys
	/// its own GameObject when the replay state is missing or its winnerNumber is -1.
	/// </summary>
	public virtual void Start () {
		config = ((Config)FindObjectOfType( typeof(Config) ));
		if (!config) return;

		replayManager = ((ReplayManager)FindObjectOfType( typeof(ReplayManager) ));

		if (config.tutorial && Application.loadedLevelName != "LevelUp") {
			if (!replayManager.currentState || replayManager.currentState.winnerNumber == -1) {
				Destroy( gameObject );
				return;
			}
		}

		comparisonScreen = ((ComparisonScreen)FindObjectOfType( typeof(ComparisonScreen) ));
		bar = ((tk2dBaseSprite)GetComponent( typeof(tk2dBaseSprite) ));

		coinsLabel = ((tk2dTextMesh)GameObject.Find("CoinsLabel").GetComponent( typeof(tk2dTextMesh) ));
		rankLabel = ((tk2dTextMesh)GameObject.Find("RankLabel").GetComponent( typeof(tk2dTextMesh) ));
		xpLabel = ((tk2dTextMesh)GameObject.Find("XpLabel").GetComponent( typeof(tk2dTextMesh) ));
		levelLabel = ((tk2dTextMesh)GameObject.Find("LevelLabel").GetComponent( typeof(tk2dTextMesh) ));
		xpBar = ((tk2dBaseSprite)GameObject.Find("XpBar").GetComponent( typeof(tk2dBaseSprite) ));
		xpFiller = ((tk2dBaseSprite)GameObject.Find("XpFiller").GetComponent( typeof(tk2dBaseSprite) ));

		GameObject xpRaysObj = GameObject.Find("XpRays");
		GameObject coinsRaysObj = GameObject.Find("CoinsRays");
		GameObject rankRaysObj = GameObject.Find("RankRays");

		// Ray sprites are optional to find here and stay hidden until an animation turns them on.
		if (xpRaysObj) {
			xpRays = ((tk2dBaseSprite)xpRaysObj.GetComponent( typeof(tk2dBaseSprite) ));
			xpRaysObj.renderer.enabled = false;
		}
		
		if (coinsRaysObj) {
			coinsRays = ((tk2dBaseSprite)coinsRaysObj.GetComponent( typeof(tk2dBaseSprite) ));
			coinsRaysObj.renderer.enabled = false;
		}
		
		if (rankRaysObj) {
			rankRays = ((tk2dBaseSprite)rankRaysObj.GetComponent( typeof(tk2dBaseSprite) ));
			rankRaysObj.renderer.enabled = false;
		}

		EventManager.subscribe("currencyBalanceUpdated", updateCurrency, this);
		EventManager.subscribe("coinsAward", animateCurrency, this);

		// Button handlers are only subscribed outside the tutorial, so clicks do nothing there.
		if (!config.tutorial) {
			EventManager.subscribe("currencyButtonClicked", onCurrencyButtonClick, this);
			EventManager.subscribe("rankButtonClicked", onRankButtonClick, this);
			EventManager.subscribe("xpButtonClicked", onXpButtonClick, this);
		}

		EventManager.subscribe("xpChanged", updateScreenshot, this);

		setup();
	}

	/// <summary>
	/// HOTween changes the fields but not the text meshes, so each flagged label is rewritten and
	/// committed every frame while its tween runs.
	/// </summary>
	public virtual void Update() {	
		if (animateXp) {
			xpLabel.text = currentXp + "%";
			xpLabel.Commit();
		}
			
		if (animatingWonGems) {
			rankLabel.text = wonGems.ToString();
			rankLabel.Commit();
		}

		if (animateCoins) {
			coinsLabel.text = currency.ToString();
			coinsLabel.Commit();
		}
	}

	/// <summary>
	/// Draws stored values with no animation. It must run after Start has found the labels, because
	/// every update method writes to them.
	/// </summary>
	public virtual void setup () {
		int level = XpManager.getCurrentLevel();

		updateCurrency();

		levelLabel.text = level.ToString();
		levelLabel.Commit();

		updateWonGems();

		updateXpBar(false);
	}

	public virtual void updateWonGems () {
		wonGems = XpManager.getWonGems();
		rankLabel.text = wonGems.ToString();
		rankLabel.Commit();
	}

	/// <summary>
	/// Amounts from calls made before the tween ends add up, and the target is always stored gems
	/// plus that total. For example, with 10 stored gems, calls with 3 and then 2 give a target of
	/// 15. The second call starts a new tween on the same field.
	/// </summary>
	public virtual void animateWonGems (int gemsToAdd) {
		this.gemsToAdd += gemsToAdd;

		int newValue = XpManager.getWonGems() + this.gemsToAdd;

		AudioSource.PlayClipAtPoint(wonGemsSound, Camera.mainCamera.transform.position);

		activeWonGemsAnimation = HOTween.To(this, animationTime * 2, new TweenParms()
			.Prop("wonGems", newValue)
			.OnComplete(delegate() {
					// Uses the field rather than the parameter so the amounts of calls made
					// before this tween completed are added too.
					XpManager.addWonGems(this.gemsToAdd);
					this.gemsToAdd = 0;
					animatingWonGems = false;
					rankRays.gameObject.renderer.enabled = false;
			}));

		rankRays.gameObject.renderer.enabled = true;

		// The rays turn one full circle over the same doubled duration as the gem count.
		activeRaysAnimation = HOTween.To(rankRays.transform, animationTime * 2, new TweenParms()
			.Prop("localEulerAngles", new Vector3(0, 0, 360)));

		animatingWonGems = true;
	}

	public virtual void updateCurrency () {
		coinsLabel.text = CurrencyManager.getCurrentBalance().ToString();
		coinsLabel.Commit();

		updateScreenshot();
	}

	/// <summary>
	/// Counting starts from the stored balance, not from the last displayed value. For example,
	/// with a balance of 100 and an amount of 50, the label counts from 100 to 150. The 50 is
	/// awarded only when the tween completes.
	/// </summary>
	public virtual void animateCurrency (int amount) {
		int currencyToAdd = amount;
		int newValue = CurrencyManager.getCurrentBalance() + currencyToAdd;

		currency = CurrencyManager.getCurrentBalance();

		activeCurrencyAnimation = HOTween.To(this, animationTime, new TweenParms()
			.Prop("currency", newValue)
			.OnComplete(delegate() {
				CurrencyManager.award(currencyToAdd);
				animateCoins = false;
				coinsRays.gameObject.renderer.enabled = false;
			}));

		coinsRays.gameObject.renderer.enabled = true;

		activeRaysAnimation = HOTween.To(coinsRays.transform, animationTime, new TweenParms()
			.Prop("localEulerAngles", new Vector3(0, 0, 360)));

		animateCoins = true;
	}

	/// <summary>
	/// Snaps the bar and percentage to the stored XP first. When animating, it then tweens in
	/// XpManager.pendingXpReward, which is not awarded until the last tween completes. Example:
	/// with a threshold of 500, 400 XP in the level and 200 pending, the total is 600. That leaves
	/// a remainder of 100, so the post-level-up part gets 100/200 of animationTime and the bar
	/// fills in two halves.
	/// </summary>
	public virtual void updateXpBar (bool animate) {
		int xpInCurrentLevel = XpManager.getXpInCurrentLevel();
		int xpToNextLevel = XpManager.xpToLevelUp();
		int level = XpManager.getCurrentLevel() + 1;
		int xpToLevelAfterNext = XpManager.getXpPerLevel(level);
		float barLength = xpBar.visibleSize.x;

		// The fraction of the level done (0 to 1) sets both the filler width and the floored
		// percentage.
		float xpToShow = (xpInCurrentLevel + 0) / (float)xpToNextLevel;
		float preLevelUpDuration = 0;
		float postLevelUpDuration = 0;
		float xpRemainder = 0;

		this.currentXp = (int)Mathf.Floor(xpToShow * 100);
		xpLabel.text = this.currentXp + "%";
		xpLabel.Commit();

		float newLength = xpToShow * barLength;
		xpFiller.visibleSize = new Vector3(newLength, xpFiller.visibleSize.y, xpFiller.visibleSize.z);

		if (animate) {
			AudioSource.PlayClipAtPoint(xpSound, Camera.mainCamera.transform.position);
			xpRays.gameObject.renderer.enabled = true;
			xpInCurrentLevel += XpManager.pendingXpReward;

			if (xpInCurrentLevel >= xpToNextLevel) {
				xpRemainder = xpInCurrentLevel - xpToNextLevel;
				postLevelUpDuration = animationTime * (xpRemainder / XpManager.pendingXpReward);
				preLevelUpDuration = animationTime - postLevelUpDuration;

				Debug.Log("xpRemainder = " + xpRemainder);
				Debug.Log("XpManager.pendingXpReward = " + XpManager.pendingXpReward);
				Debug.Log("preLevelUpDuration = " + preLevelUpDuration);
				Debug.Log("postLevelUpDuration = " + postLevelUpDuration);
				xpToShow = 1;
				newLength = xpBar.visibleSize.x;

				// Reaching the threshold caps this stage at a full bar and marks a level-up as
				// pending in Config.
				config.levelupPending = true;
			}
			else {
				preLevelUpDuration = animationTime;
				xpToShow = (xpInCurrentLevel + 0) / (float)xpToNextLevel;
				newLength = xpToShow * barLength;
			}
			
			activeFillerAnimation = HOTween.To(xpFiller, preLevelUpDuration, new TweenParms()
				.Prop("dimensions", new Vector2(newLength, xpFiller.visibleSize.y))
				.OnComplete(delegate() {
					// A second stage runs only when XP goes past the threshold. Landing on it
					// exactly leaves the bar full. The level label shows the next level before
					// XpManager has actually changed level.
					if (xpRemainder != 0 && xpRemainder > 0) {
						Vector3 xpFillerOrigin = xpFiller.visibleSize;
						xpFillerOrigin.x = 0;
						xpFiller.visibleSize = xpFillerOrigin;
						xpToShow = (xpRemainder + 0) / (float)xpToLevelAfterNext;
						levelLabel.text = (XpManager.getCurrentLevel() + 1).ToString();
						levelLabel.Commit();
						newLength = xpToShow * barLength;
						activeFillerAnimation = HOTween.To(xpFiller, postLevelUpDuration, new TweenParms()
							.Prop("dimensions", new Vector2(newLength, xpFiller.visibleSize.y)));
					}
				}));

			// These rays run for twice animationTime but are killed when the percentage count
			// finishes.
			activeXpRaysAnimation = HOTween.To(xpRays.transform, animationTime * 2, new TweenParms()
				.Prop("localEulerAngles", new Vector3(0, 0, 360)));

			// In the level-up case xpToShow is 1 here, so the count first goes to 100.
			int newXp = (int)Mathf.Floor(xpToShow * 100);

			activeXpAnimation = HOTween.To(this, preLevelUpDuration, new TweenParms()
				.Prop("currentXp", newXp)
				.OnComplete(delegate() {
				// Mirrors the filler: the count restarts at 0 and goes to the remainder's
				// percentage of the next level's requirement.
				if (xpRemainder != 0 && xpRemainder > 0) {
					this.currentXp = 0;
					xpToShow = (xpRemainder + 0) / (float)xpToLevelAfterNext;
					newXp = (int)Mathf.Floor(xpToShow * 100);
					activeXpAnimation = HOTween.To(this, postLevelUpDuration, new TweenParms()
						.Prop("currentXp", newXp)
						.OnComplete(delegate() {
						animateXp = false;
						activeXpRaysAnimation.Kill();
						xpRays.gameObject.renderer.enabled = false;
						EventManager.trigger("xpAnimationComplete");
						// Awarding comes last. XpManager.award clears pendingXpReward and raises
						// xpChanged, so a repeat call would animate nothing.
						XpManager.award(XpManager.pendingXpReward);
					}));
				} else {
					animateXp = false;
					activeXpRaysAnimation.Kill();
					xpRays.gameObject.renderer.enabled = false;
					EventManager.trigger("xpAnimationComplete");
					XpManager.award(XpManager.pendingXpReward);
				}
			}));

			animateXp = true;
		}
	}

	/// <summary>
	/// Has no body here, so the xpChanged event and updateCurrency calls reach a no-op unless a
	/// subclass overrides it.
	/// </summary>
	public virtual void updateScreenshot () {
	}

	public virtual void onCurrencyButtonClick () {
		Debug.Log("onCurrencyButtonClick");
		CurrencyManager.showStore();
	}
	
	public virtual void onRankButtonClick () {
		Debug.Log("onRankButtonClick");
		NativeDialogs.Instance.ShowMessageBox(string.Empty, "Weekly tournament coming soon!", new string[]{"OK"}, false, delegate (string buttonName) {
		});
	}

	public virtual void onXpButtonClick () {
		// Any scene whose name contains "Level" returns early. Otherwise a load of the LevelUp
		// scene is requested through EventManager.
		if (Application.loadedLevelName == "LevelUp" || Application.loadedLevelName.Contains("Level")) return;

		FlowManager flowManager = ((FlowManager)FindObjectOfType( typeof(FlowManager) ));
		EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("LevelUp"));
	}
}
