/*
 * Drives the daily reward screen's button as a two-state control. As a spin button it triggers
 * "spin", disables itself and relabels itself "START PLAYING". When "spinComplete" arrives it is
 * re-enabled, and a click then shows the web view and requests the "Comparison" level. Every click
 * goes through onClick to whichever Action is current.
 */
using System;
using UnityEngine;

public class DailyRewardSlotButton: MonoBehaviour 
{
	public SlotsButtonStates state;
	public bool isEnabled = false;
	public tk2dTextMesh buttonText;
	
	private tk2dUIItem uiItem;
	private tk2dSprite buttonGraphic;
	private Action action;
	
    public void Start() 
	{   
     	Transform _buttonGraphic = transform.Find("ButtonGraphic");
		Transform _buttonLabel = null;
		
		buttonGraphic = _buttonGraphic.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
		
		_buttonLabel =	_buttonGraphic.transform.Find("Label");
		buttonText = _buttonLabel.GetComponent(typeof(tk2dTextMesh)) as tk2dTextMesh;
		
		setSpinButton();
	}
	
    public void Update() 
	{
		
	}
	
	/// <summary>
	/// OnEnable and OnDisable run both from Unity and from here, and the -= before += keeps onClick
	/// attached only once.
	/// </summary>
	public void setEnabled(bool value)
	{
		isEnabled = value;
		if(isEnabled)
			OnEnable();
		else
			OnDisable();
	} 
	
	public void OnEnable() {
		uiItem = GetComponent(typeof(tk2dUIItem)) as tk2dUIItem;
		uiItem.OnClickUIItem -= onClick;
		uiItem.OnClickUIItem += onClick;
		show();
	}
	
	public void OnDisable()  {
		// uiItem is assigned only in OnEnable, so this relies on OnEnable having run before.
		uiItem.OnClickUIItem -= onClick;
		hide();
	}	
	
	public void setSpinButton() {
		EventManager.subscribe("spinComplete", onSpinComplete, this);
		action = onSpinClicked;
		setEnabled( true );
	}
	
	public void setPlayButton() {
		state = SlotsButtonStates.Play;
		buttonText.text = "START PLAYING";
		buttonText.Commit();
		action = onPlayClicked;
	}
	
	public void onClick(tk2dUIItem item)
	{
		if(isEnabled)
			action();
	}
	
	public void onSpinClicked()
	{
		EventManager.trigger("spin");
		// The button stays disabled until onSpinComplete, so the swapped play action cannot fire
		// mid-spin.
		setEnabled(false);
		setPlayButton();
	}
	
	public void onPlayClicked() {
		WebViewObject.setViewVisibility(true);
		
		EventManager.trigger("levelLoadRequest", new UnityScript.Lang.Array("Comparison"));
	}
	
	public void onSpinComplete() {
		setEnabled(true);
	}
	
	public void hide() {		
		// hide moves this object and every child holding a Renderer to layer 9, and show returns
		// them to layer 0.
		Component[] list = GetComponentsInChildren(typeof(Renderer));
		foreach (Renderer childRenderer in list)
			childRenderer.gameObject.layer = 9;
		gameObject.layer = 9;
	}
     
	public void show() {
		Component[] list = GetComponentsInChildren(typeof(Renderer));
		gameObject.layer = 0;
		foreach (Renderer childRenderer in list)
			childRenderer.gameObject.layer = 0;
	} 
}
