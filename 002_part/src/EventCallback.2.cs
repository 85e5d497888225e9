using System;

/// <summary>
/// Adapts a C# delegate to the Boo callable interface used by EventManager and the callback
/// parameters; Call always returns null.
/// </summary>
public class EventCallback : Boo.Lang.ICallable {
	private readonly Action<object[]> handler;

	private EventCallback(Action<object[]> handler) {
		this.handler = handler;
	}

	public static EventCallback From(Action action) {
		return new EventCallback(args => action());
	}

	/// <summary>
	/// The typed form casts the first argument to T, so it throws if the event was triggered with
	/// no arguments or with a value of another type.
	/// </summary>
	public static EventCallback From<T>(Action<T> action) {
		return new EventCallback(args => action((T)args[0]));
	}

	public object Call(object[] args) {
		handler(args);
		return null;
	}
}
