/*
 * Routes event triggers and subscriptions through static methods, so callers can use them before
 * any real event manager exists. Until registerActualManager is called, triggers and subscriptions
 * are queued in the order they arrive. Registration then replays the queued triggers first and the
 * queued subscriptions after them. Later calls go straight to the manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Holds one queued subscribe call's arguments until a manager registers.
/// </summary>
public class PendingSubscription
{
	public string topicName;
	public Action handler;
	public UnityEngine.Object context;
	
	public PendingSubscription(string _topicName, Action _handler, UnityEngine.Object _context)
	{
		topicName = _topicName;
		handler = _handler;
		context = _context;
	}
}


public class EventManagerProxy : MonoBehaviour {

	static IEventManager actualManager;

	static List<string> pendingTriggers = new List<string>();
	static List<PendingSubscription> pendingSubscriptions = new List<PendingSubscription>();
	
	static public void registerActualManager(IEventManager eventManager)
	{
		actualManager = eventManager;
		
		foreach (string triggerName in pendingTriggers)
		{
			actualManager.trigger(triggerName);
		}
		
		foreach (PendingSubscription sub in pendingSubscriptions)
		{
			actualManager.subscribe(sub.topicName, sub.handler, sub.context);
		}
	}
	
	static public void trigger(string topicName)
	{
		if (actualManager != null)
		{
			actualManager.trigger(topicName);
		}
		else
		{
			pendingTriggers.Add(topicName);
		}
	}
	
	static public void subscribe(string topicName, Action handler, UnityEngine.Object context)
	{
		if (actualManager != null)
		{
			actualManager.subscribe(topicName, handler, context);
		}
		else
		{
			pendingSubscriptions.Add(new PendingSubscription(topicName, handler, context));
		}
	}
}
