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
		// Arguments are passed positionally to the wrapped delegate, so their count and types must
		// match its signature or the call throws.
		return handler.DynamicInvoke(args);
	}
}
