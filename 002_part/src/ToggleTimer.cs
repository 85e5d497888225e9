/*
 * Alternates calls to the onEnable and onDisable callbacks as a coroutine. Two recurring
 * CountdownTimers, each with a period of enableDuration plus disableDuration, fire per-instance
 * events, with the second started enableDuration later. stop() halts and removes both timers.
 */
using UnityEngine;
using System.Collections;

public class ToggleTimer : MonoBehaviour {
	
	public float enableDuration = 0;
	public float disableDuration = 0;
	
 	
	CountdownTimer enableTimer;
	CountdownTimer disableTimer;
	
	public Boo.Lang.ICallable onEnable;
	public Boo.Lang.ICallable onDisable;
	
	public IEnumerator run()
	{
		float cycleLength = enableDuration + disableDuration;
		// The instance id keeps several ToggleTimers from hearing each other's events.
		string enableEventName = "ToggleTimer" + GetInstanceID() + "enable";
		string disableEventName = "ToggleTimer" + GetInstanceID() + "disable";
		
		EventManager.subscribe(enableEventName, delegate() {
			if(onEnable != null) onEnable.Call(new object[0]);
		}, this);
		EventManager.subscribe(disableEventName, delegate() {
			if(onDisable != null) onDisable.Call(new object[0]);
		}, this);
		
		enableTimer = gameObject.AddComponent(typeof(CountdownTimer)) as CountdownTimer;
		enableTimer.eventName = enableEventName;
		enableTimer.recurring = true;
		enableTimer.startCounting(cycleLength);
		if(onEnable != null) onEnable.Call(new object[0]);
	
		// This wait sets the offset, e.g. 2s on and 3s off gives a 5s cycle with enable at 0, 5,
		// 10 and disable at 2, 7, 12.
		yield return new WaitForSeconds(enableDuration);
		
		disableTimer = gameObject.AddComponent(typeof(CountdownTimer)) as CountdownTimer;
		disableTimer.eventName = disableEventName;
		disableTimer.recurring = true;
		disableTimer.startCounting(cycleLength);
		if(onDisable != null) onDisable.Call(new object[0]);
	}
	
	/// <summary>
	/// disableTimer is assigned only after run's first wait.
	/// </summary>
	public void stop()
	{
		enableTimer.stop();
		disableTimer.stop();
		
		Destroy(enableTimer);
		Destroy(disableTimer);
	} 
}
