using UnityEngine;

/// <summary>
/// Chapter goal is any theft; the player is capped below the win threshold so stealing, not
/// collecting, decides the level.
/// </summary>
[System.Serializable]
public class TutorialChapterSteal : TutorialChapter
{

	private bool didSteal;
	private Moonster playerMoonster, targetMoonster;
	private int maxAllowedGems;




	// Use this for initialization
	public override void Start ()
	{
		base.Start();
		EventManager.subscribe("onGemCollection", (System.Action<int, bool, bool>)((quantity, subtract, theft) => this.onGemCollection(quantity, subtract, theft)), this);
		
		this.playerMoonster = (Moonster) GameObject.Find("Playground/Tutorial_Player/Moonster").GetComponent(typeof(Moonster));
		this.targetMoonster = (Moonster) GameObject.Find("Playground/Target_Moonster/Moonster").GetComponent(typeof(Moonster));
		this.targetOpponent();

		// Eleven below the threshold, e.g. threshold 50 gives a cap of 39, so one more jackpot-sized
		// gain cannot finish the level.
		this.maxAllowedGems = this.config.tutorialWinThreshold - 11;
	}
	
	// Update is called once per frame
	public override void Update ()
	{
		// The cap is applied only while the moonster is not slow, so a gain made mid-motion is
		// clamped once it slows.
		if (!this.playerMoonster.isSlow && this.playerMoonster.quantity > this.maxAllowedGems) {
			this.playerMoonster.setQuantity(this.maxAllowedGems);
		}
	}

	public virtual void targetOpponent()
	{
		this.setTarget(this.targetMoonster.gameObject);
	}

	public virtual void onGemCollection(int amount, bool subtract, bool theft)
	{
		if (theft) {
			this.didSteal = true;
		}
	}

	public override bool isSuccess()
	{
		return this.didSteal;
	}

}
