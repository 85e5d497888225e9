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
    /// <summary>
    /// Arguments must match the delegate's parameters in count and type, or DynamicInvoke throws.
    /// </summary>
    public object Call(object[] args)
    {
        return handler.DynamicInvoke(args);
    }
}
