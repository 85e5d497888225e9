/*
 * Runs a tutorial step that succeeds once a gem worth 10 is collected. Start clears the static
 * flag and subscribes to gem collections. It then either passes at once, when preWin is set and
 * the player already holds at least the config's tutorialWinThreshold, or points the moonster at
 * the nearest such gem it can see. The flag is static, so TutorialLogic reads it through
 * wasChapterSuccessful after this instance has done its work.
 */
using UnityEngine;

[System.Serializable]
public class TutorialChapterJackpots : TutorialChapter
{
	public bool preWin;
	[System.NonSerialized]
	private static bool jackpotCollected;
	private Gem[] allGems;

	public static bool wasChapterSuccessful()
	{
		return jackpotCollected;
	}

	public override void Start()
	{
		jackpotCollected = false;
		base.Start();
		EventManager.subscribe("onGemCollection", (System.Action<int, bool, bool>)((quantity, subtract, theft) =>
		{	
			if (quantity == 10)
				jackpotCollected = true;
		}), this);

		this.allGems = (Gem[]) Object.FindObjectsOfType(typeof(Gem));
		if (this.preWin && (Moonster.getCurrentPlayer().quantity >= ((Config) Object.FindObjectOfType(typeof(Config))).tutorialWinThreshold))
		{
			jackpotCollected = true;
			EventManager.trigger("chapterSuccess");
			this.onChapterSuccess();
		}
		else
			this.findTargetJackpot();
	}

	/// <summary>
	/// Only gems that are available and worth 10 are considered, keeping the closest one with line
	/// of sight. If none qualifies, the chapter is marked successful without a collection so the
	/// tutorial can continue.
	/// </summary>
	public virtual void findTargetJackpot()
	{
		Gem nearestReachableActiveJackpot = null;

		float distanceToNearestReachableActiveJackpot = float.PositiveInfinity;
        
		foreach (Gem gem in this.allGems) {
			if (gem.available && (gem.quantity == 10)) {
				float dist = Vector2.Distance(this.moonster.transform.position, gem.transform.position);
				if (dist < distanceToNearestReachableActiveJackpot && LosChecker.hasLos(this.moonster, gem.gameObject)) {
					nearestReachableActiveJackpot = gem;
					distanceToNearestReachableActiveJackpot = dist;
				}
			}
		}
		if (nearestReachableActiveJackpot) {
			this.setTarget(nearestReachableActiveJackpot.gameObject);
		}
		else {
			Debug.Log("Moonster position is " + this.moonster.transform.position);
			Debug.LogError("No LOS to any jackpot, skipping jackpot chapter without collection");
			TutorialChapterJackpots.jackpotCollected = true;
			this.onChapterSuccess();
		}
	}

	public override bool isSuccess()
	{
		return jackpotCollected;
	}
}
