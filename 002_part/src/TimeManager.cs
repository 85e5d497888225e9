/*
 * Controls the global time scale: callers set named pause reasons and a slow motion flag through
 * the static setters. Each change recomputes Time.timeScale, freezing at 0 if any reason is
 * active, else using timeScaleInSlowMotion in slow motion, else 1. Loading a level clears slow
 * motion and the "confirmation" reason.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimeManager : MonoBehaviour
{
	private static TimeManager _instance;
	private Dictionary<string,bool> waitingFor = new Dictionary<string, bool>(); 
	private bool slowMotion;
	public float timeScaleInSlowMotion;
	
	public static TimeManager getInstance()
	{
		// The instance is found in the scene on first use and cached.
		if(!_instance) _instance = FindObjectOfType(typeof(TimeManager)) as TimeManager;
		return _instance;
	}
	
	void OnLevelWasLoaded()
	{
		setSlowMotion(false);
		setWaitingFor("confirmation", false);
	} 
	
	
	public bool waitingForAnything()
	{
		foreach(string key in waitingFor.Keys)
			if(waitingFor[key])
				return true;
		return false;
	}
	
	public void updateTimeScale()
	{
		if(waitingForAnything())
		{
			Time.timeScale = 0;
			EventManager.trigger("freezeTime");
		}
		else if(slowMotion)
		{
			Time.timeScale = timeScaleInSlowMotion;
			EventManager.trigger("unFreezeTime");
		}
		else
		{
			Time.timeScale = 1;
			EventManager.trigger("unFreezeTime");
		}
	}
	
	public static void setWaitingFor(string reason, bool value)
	{
		TimeManager _manager = getInstance();
		// Setting by key adds a new reason or overwrites an existing one, so repeated calls never
		// duplicate it.
		_manager.waitingFor[reason] = value;
		
		_manager.updateTimeScale();
	}
	
	public static void setSlowMotion(bool value)
	{
		TimeManager _manager = getInstance();
		_manager.slowMotion = value;
		
		_manager.updateTimeScale();
	} 
}
