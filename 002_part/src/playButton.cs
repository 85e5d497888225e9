/*
 * Starts a pass-and-play game on the level chosen in the LevelSelection dropdown, either when the
 * object named PassAndPlay is clicked or when the passAndPlaySelected event fires.
 */
using UnityEngine;
using System;

[System.Serializable]
public class playButton : MonoBehaviour
{
	//variables
	tk2dUIItem uiItem;
	private Config config;
	
	private tk2dUIDropDownMenu levelSelector;
	
	//methods
	public void Start()
	{
		config = (Config)FindObjectOfType(typeof(Config));
		levelSelector = (tk2dUIDropDownMenu)GameObject.Find("LevelSelection").GetComponentInChildren(typeof(tk2dUIDropDownMenu));
		EventManager.subscribe("passAndPlaySelected", new ActionCallable(new Action(onPassAndPlaySelected)), this);
	}
	
	public void Update(){
		
	}
	
	public void OnEnable()
	{
		uiItem = (tk2dUIItem)GetComponent(typeof(tk2dUIItem));
		uiItem.OnClickUIItem += onClick;
	}
	
	public void OnDisable()
	{
		uiItem.OnClickUIItem -= onClick;
	}
	
	public void onClick(tk2dUIItem item)
	{
		Debug.Log("play");
		
		// A click on an object with any other name is only logged.
		if (gameObject.name == "PassAndPlay") { 
			onPassAndPlaySelected();
			return;
		}
	}
	
	public void onPassAndPlaySelected()
	{
		// Replay is turned off before the level loads; SelectedItem must parse as an integer level
		// number.
		config.passAndPlay = true;
		config.enableReplay = false;
		
		((LevelManager)FindObjectOfType(typeof(LevelManager))).loadLevel(int.Parse(levelSelector.SelectedItem));
	}
}
