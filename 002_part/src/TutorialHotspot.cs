/*
 * Hides its renderer at start. When the current player's moonster enters the trigger, it sets
 * isTriggered and moves the object to layer 9.
 */
using UnityEngine;

[System.Serializable]
public class TutorialHotspot : MonoBehaviour
{
	public bool isTriggered;

	public virtual void Start()
	{
		this.gameObject.renderer.enabled = false;
	}

	public virtual void Update()
	{
	}

	public virtual void OnTriggerEnter(Collider other)
	{
		Moonster moonster = (Moonster) other.GetComponent(typeof(Moonster));
		if (moonster.isCurrentPlayer) {
			this.isTriggered = true;
			this.gameObject.layer = 9;
		}
	}

}
