/*
 * Adapts EventManager's static trigger and subscribe to IEventManager; the wrapped Action is
 * called with no arguments.
 */
using UnityEngine;

[System.Serializable]
public class EMImplementation : IEventManager {
	public virtual void trigger (string topicName) {
		EventManager.trigger(topicName);
	}
	
	public virtual void subscribe (string topicName, System.Action handler, Object context) {
		EventManager.subscribe(topicName, new CallableHandler(new System.Action(delegate() {
			handler();
		})), context);
	}
}
