/// <summary>
/// Adapts any delegate to a Boo callable, so EventManager can invoke it with an argument array.
/// </summary>
public class EventCallback : Boo.Lang.ICallable
{
    private readonly System.Delegate handler;
    public EventCallback(System.Delegate handler)
    {
        this.handler = handler;
    }

	public static EventCallback From(System.Action action) {
		return new EventCallback(action);
	}

	/// <summary>
	/// The typed form takes the first argument as T.
	/// </summary>
	public static EventCallback From<T>(System.Action<T> action) {
		return new EventCallback(action);
	}
    /// <summary>
    /// Arguments are fitted to the delegate's parameters as CallableHandler fits them.
    /// </summary>
    public object Call(object[] args)
    {
        return new CallableHandler(handler).Call(args);
    }
}
