/*
 * Guides the moonster to a sundrop (an ExtraPull) and succeeds once an addPull event arrives. For
 * an optional chapter it also succeeds once the moonster's quantity reaches TutorialLogic's
 * quantityToComplete. Start records the starting quantity, subscribes to addPull, gathers every
 * ExtraPull in the scene, then picks a target.
 */
using UnityEngine;

[System.Serializable]
public class TutorialChapterSundrops : TutorialChapter
{
	public bool isOptional;
	private bool sundropCollected;
	private int gemsCollected;
	private ExtraPull[] allSundrops;
	private ExtraPull nearestReachableActiveSundrop, nearestReachableInactiveSundrop;
	private float distanceToNearestReachableActiveSundrop = float.PositiveInfinity,
		distanceToNearestReachableInactiveSundrop = float.PositiveInfinity;

	public override void Start()
	{
		base.Start();

		this.gemsCollected = this.moonster.quantity;
		EventManager.subscribe("addPull", (() => this.sundropCollected = true), this);

		this.allSundrops = (ExtraPull[]) Object.FindObjectsOfType(typeof(ExtraPull));
		this.findTargetSundrop();
	}

	/// <summary>
	/// Prefers the nearest available sundrop in line of sight. It falls back to an unavailable one
	/// farther than closeTargetThreshold and makes that one available. The best distances are
	/// fields, so a second call compares against earlier results rather than starting again from
	/// infinity.
	/// </summary>
	public virtual void findTargetSundrop()
	{
		tk2dSprite sprite = (tk2dSprite) this.moonster.GetComponent(typeof(tk2dSprite));
		float moonsterWidth = sprite.GetBounds().extents.x;
		
		foreach (ExtraPull sundrop in this.allSundrops) {
			float dist = Vector2.Distance(this.moonster.transform.position, sundrop.transform.position);
			
			if (sundrop.available) {
				if (dist < this.distanceToNearestReachableActiveSundrop && LosChecker.hasLos(this.moonster, sundrop.gameObject)) {
					this.nearestReachableActiveSundrop = sundrop;
					this.distanceToNearestReachableActiveSundrop = dist;
				}
			}
			else if (!this.nearestReachableActiveSundrop && dist > ((TutorialLogic) Object.FindObjectOfType(typeof(TutorialLogic))).closeTargetThreshold) {
				if (dist < this.distanceToNearestReachableInactiveSundrop && LosChecker.hasLos(this.moonster, sundrop.gameObject)) {
					this.nearestReachableInactiveSundrop = sundrop;
					this.distanceToNearestReachableInactiveSundrop = dist;

				}
			}
		}
		ExtraPull nearestSundrop;
		if (this.nearestReachableActiveSundrop) {
			nearestSundrop = this.nearestReachableActiveSundrop;
		}
		else if (this.nearestReachableInactiveSundrop){
			nearestSundrop = this.nearestReachableInactiveSundrop;
			nearestSundrop.available = true;	// is "interactively" spawned and appears in the tutorial
		}
		else {
			Debug.LogError("No sundrop reachable, moonster localPosition = " + this.moonster.transform.localPosition);
			// With no candidate, no target is set and the chapter relies on its success checks
			// alone.
			return;
		}
		this.setTarget(nearestSundrop.gameObject);
	}

	public override bool isSuccess()
	{
		// if quantity has reached for chapter to be completed successfully
		return (this.isOptional && (this.moonster.quantity >= ((TutorialLogic) Object.FindObjectOfType(typeof(TutorialLogic))).quantityToComplete)) || this.sundropCollected;
	}

}
