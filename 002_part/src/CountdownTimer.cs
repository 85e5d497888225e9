/*
 * Times a span with Time.time: startCounting sets the duration and starts, and Update calls finish
 * once the remaining time reaches zero. finish triggers eventName if set, then restarts when
 * recurring or removes the component when autoDestroy.
 */
using UnityEngine;

[System.Serializable]
public class CountdownTimer : MonoBehaviour {
	public bool isDone;
	public float startTime;
	public float duration;
	public string eventName = string.Empty;
	public bool autoDestroy = true;
	public bool recurring;

	public virtual bool isRunning
	{
		get {
			bool result = !isDone;
			// A startTime of 0 means not started, so after stop isRunning is false.
			if (result) {result = startTime != 0;}
			return result;
		}
	}
	
	public virtual float elapsedTime
	{
		get { return startTime != 0 ? Time.time - startTime : -1; }
	}

	public virtual float remainingTime
	{
		// Returns -1 when not started or when no duration is set.
		get { return (isDone) ? 0 : (startTime != 0 && duration != 0) ? (startTime + duration - Time.time) : -1; }
	}
	
	public virtual void startCounting(float timeToCount) {
		duration = timeToCount;
		run();
	}
	
	public virtual void run() {
		startTime = Time.time;
		isDone = false;
	}
	
	public virtual void stop() {
		startTime = 0;
		isDone = false;
	}
	
	public void Update() {
		if(!isDone && duration > 0 && startTime > 0 && remainingTime <= 0) finish();
	}	
	
	public virtual void finish() {
		isDone = true;
		if(eventName != string.Empty) {
			if(!recurring) Debug.Log("timer triggering "+eventName);
			EventManager.trigger(eventName);
		}
		
		//autodestroy or reset timer for next run
		if(recurring) run();
			
		else if(autoDestroy) Destroy(this);
	}
}
