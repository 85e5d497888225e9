using System;
using Boo.Lang;

//wraps a delegate so it can be handed to code that expects a callable
public class ActionCallable : ICallable
{
	private readonly Delegate handler;
	
	public ActionCallable(Delegate handler)
	{
		this.handler = handler;
	}
	
	public object Call(object[] args)
	{
		// Arguments are passed positionally to the wrapped delegate, fitted to its signature as
		// CallableHandler fits them.
		return new CallableHandler(handler).Call(args);
	}
}
