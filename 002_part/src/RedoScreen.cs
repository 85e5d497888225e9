/*
 * Shows a full-screen redo sprite with a sound, then hides it after one second and announces
 * "redoScreenDone" to listeners such as RedoBuyButton.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class RedoScreen : MonoBehaviour
{
	private tk2dBaseSprite sprite;
	
	public AudioClip redoSound;

	public virtual void Start ()
	{
		sprite = (tk2dBaseSprite)GetComponent(typeof(tk2dBaseSprite));
		hide();
	}

	public virtual void Update ()
	{
	}

	public virtual void show ()
	{
		AudioSource.PlayClipAtPoint(redoSound,Camera.mainCamera.transform.position);
		sprite.gameObject.renderer.enabled = true;
		// The event fires before the sprite is hidden, once per call to show.
		StartCoroutine(startTimer());
	}

	public virtual IEnumerator startTimer ()
	{
		yield return new WaitForSeconds(1);
		EventManager.trigger("redoScreenDone");
		hide();
	}

	public virtual void hide ()
	{
		sprite.gameObject.renderer.enabled = false;
	}
}
