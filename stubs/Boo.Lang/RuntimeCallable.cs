// Stand-in for the Boo.Lang runtime: a callable that invokes a named method on a target by reflection.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Boo.Lang.Runtime;

namespace Boo.Lang {
	public class RuntimeCallable : ICallable {
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		readonly object target;
		readonly string methodName;

		// self is taken for the callers' sake; the method is always looked up and invoked on target.
		public RuntimeCallable(object target, object self, string methodName) {
			this.target = target;
			this.methodName = methodName;
		}

		// Calls the method with the given arguments: extra arguments are dropped, missing ones
		// take the parameter's default, and each argument is coerced to its parameter type.
		public object Call(object[] args) {
			if (args == null) args = new object[0];
			MethodInfo method = FindMethod(args.Length);
			ParameterInfo[] parameters = method.GetParameters();
			object[] callArgs = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++) {
				Type type = parameters[i].ParameterType;
				if (type.IsByRef) type = type.GetElementType();
				if (i < args.Length) {
					callArgs[i] = args[i] == null ? null : RuntimeServices.Coerce(args[i], type);
				} else if (parameters[i].HasDefaultValue) {
					callArgs[i] = parameters[i].DefaultValue;
				} else {
					callArgs[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
				}
			}
			try {
				return method.Invoke(method.IsStatic ? null : target, callArgs);
			} catch (TargetInvocationException e) {
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// Picks the method of that name, searching the target's class and then its base classes
		// (so private methods are found too), whose parameter count is closest to the argument count.
		MethodInfo FindMethod(int argCount) {
			MethodInfo best = null;
			int bestDistance = int.MaxValue;
			for (Type type = target.GetType(); type != null; type = type.BaseType) {
				foreach (MethodInfo m in type.GetMethods(Flags)) {
					if (m.Name != methodName || m.IsGenericMethodDefinition) continue;
					int distance = Math.Abs(m.GetParameters().Length - argCount);
					if (distance < bestDistance) {
						best = m;
						bestDistance = distance;
					}
				}
			}
			if (best == null) throw new MissingMethodException(target.GetType().FullName, methodName);
			return best;
		}
	}
}
