/*
 * Adapts delegates with zero, one or two parameters to ICallable. Call takes the arguments from
 * the args array by position, casts each one to the declared type, invokes the delegate and always
 * returns null.
 */
using System;
using Boo.Lang;

// Wraps a method so it can be passed where an ICallable is expected (ex. EventManager subscriptions)
public class CallableAction : ICallable
{
    Action action;

    public CallableAction(Action action)
    {
        this.action = action;
    }

    public object Call(object[] args)
    {
        // The args array is ignored, so any array, even an empty one, works.
        action();
        return null;
    }
}

public class CallableAction<T> : ICallable
{
    Action<T> action;

    public CallableAction(Action<T> action)
    {
        this.action = action;
    }

    public object Call(object[] args)
    {
        action((T) args[0]);
        return null;
    }
}

public class CallableAction<T1, T2> : ICallable
{
    Action<T1, T2> action;

    public CallableAction(Action<T1, T2> action)
    {
        this.action = action;
    }

    public object Call(object[] args)
    {
        // Extra elements in args are ignored. Fewer than two elements throw
        // IndexOutOfRangeException, and a value of the wrong type fails the cast.
        action((T1) args[0], (T2) args[1]);
        return null;
    }
}
