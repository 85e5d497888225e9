// Stand-in for the Boo.Lang runtime: the callable interface that event handlers implement.
namespace Boo.Lang {
	public interface ICallable {
		object Call(object[] args);
	}
}
