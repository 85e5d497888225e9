/*
 * Drives the on-screen booster counter. It starts hidden; show turns on every child renderer,
 * resets the button to its enabled sprite, refreshes the count and sets the Booster icon.
 * updateCounter reads the remaining boosts from whichever object is tagged CurrentPlayer and
 * reports zero when that moonster lacks the booster powerup.
 */
using UnityEngine;

public class PowerupCounter : MonoBehaviour {

	private tk2dSprite background;
	private tk2dSprite powerupIcon;
	private tk2dTextMesh counterLabel;
	private TurnLogic turnLogic;
	private Booster booster;
	private MineDeployer mineDeployer;
	
	public virtual void Start () {
		hide();
		turnLogic = (TurnLogic) FindObjectOfType(typeof(TurnLogic));
		booster = (Booster) FindObjectOfType(typeof(Booster));
		mineDeployer = (MineDeployer) FindObjectOfType(typeof(MineDeployer));
		// The button sprite is looked up by the global object name PowerupCounter rather than
		// taken from this component's own object.
		background = (tk2dSprite) GameObject.Find("PowerupCounter").GetComponent(typeof(tk2dSprite));
		powerupIcon = (tk2dSprite) background.transform.Find("PowerupIcon").GetComponent(typeof(tk2dSprite));
		counterLabel = (tk2dTextMesh) background.transform.Find("PowerupCounterLabel").GetComponent(typeof(tk2dTextMesh));
	}
	
	public virtual void Update () {
	}
	
	public virtual void updateCounter() {
		int amount = 0;
		
		GameObject currentPlayer = GameObject.FindGameObjectWithTag("CurrentPlayer");
		
		Moonster currentMoonster = (Moonster) currentPlayer.GetComponent(typeof(Moonster));
		
		// A moonster without the Booster powerup shows 0, whatever its remainingBoosts holds.
		if (currentMoonster.hasPowerup(PowerupTypes.Booster)) amount = currentMoonster.remainingBoosts;
	
		counterLabel.text = amount.ToString();
		// The text mesh is only rebuilt on Commit, so the new count appears after this call.
		counterLabel.Commit();
		// Only the empty state is set here; show sets the enabled sprite before calling this, so on
		// show a zero count ends up with the disabled sprite.
		if (amount == 0) background.SetSprite("powerupButton_disable");
	}
	
	public virtual void hide() {
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		foreach (Renderer i in renderers) i.gameObject.renderer.enabled = false;
		gameObject.renderer.enabled = false;
	}
	
	public virtual void show() {
		Component[] renderers = GetComponentsInChildren(typeof(Renderer));
		foreach (Renderer i in renderers) i.gameObject.renderer.enabled = true;
		gameObject.renderer.enabled = true;

		background.SetSprite("powerupButton_enable");
		updateCounter();
		
		powerupIcon.SetSprite("Booster");
	}
}
