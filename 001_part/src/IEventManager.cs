/*
 * Declares a publish/subscribe contract keyed by topic name, with parameterless handlers
 * registered alongside a Unity object.
 */
using UnityEngine;
using System;

public interface IEventManager
{
	void trigger( string topicName );
	void subscribe( string topicName, Action _handler, UnityEngine.Object _context );
}
