/*
 * Animates a loading label by adding one dot every timePerState seconds, then going back to the
 * original text after three dots.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LoadingText : MonoBehaviour
{
	public float timePerState;
	
	private tk2dTextMesh label;
	private string initialText;
	
	public void Start()
	{
		label = (tk2dTextMesh)GetComponent(typeof(tk2dTextMesh));
		initialText = label.text;
		
		StartCoroutine(updateText());
	}
	
	public IEnumerator updateText ()
	{		
		while (true)
		{
			// Three dots wrap back to the bare text.
			if (label.text == initialText + "...")
				label.text = initialText;
			else
				label.text += ".";
			label.Commit();
				
			yield return new WaitForSeconds(timePerState);
		}
	}
}	
