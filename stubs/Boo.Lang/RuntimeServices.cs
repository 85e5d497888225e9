// Stand-in for the Boo.Lang runtime: the dynamic helpers (concatenation, truthiness, equality,
// unboxing and coercion) that compiled UnityScript code calls.
using System;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang.Runtime {
	public static class RuntimeServices {
		// String concatenation; a null right-hand side adds nothing.
		public static string op_Addition(string lhs, object rhs) {
			return lhs + Convert.ToString(rhs, CultureInfo.InvariantCulture);
		}

		// Boo truthiness: null and false are false, numbers are true when non-zero, strings when
		// non-empty; a type with an implicit conversion to bool decides for itself; anything else is true.
		public static bool ToBool(object value) {
			if (value == null) return false;
			if (value is bool) return (bool)value;
			if (value is string) return ((string)value).Length != 0;
			if (value is char) return (char)value != '\0';
			if (IsNumber(value)) return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			MethodInfo toBool = FindConversion(value.GetType(), typeof(bool));
			if (toBool != null) return (bool)toBool.Invoke(null, new object[] { value });
			return true;
		}

		// Null-aware equality; numbers of any type compare by value.
		public static bool EqualityOperator(object lhs, object rhs) {
			if (lhs == null || rhs == null) return lhs == rhs;
			if (IsNumber(lhs) && IsNumber(rhs)) {
				if (IsFloating(lhs) || IsFloating(rhs)) {
					return Convert.ToDouble(lhs, CultureInfo.InvariantCulture) == Convert.ToDouble(rhs, CultureInfo.InvariantCulture);
				}
				return Convert.ToDecimal(lhs, CultureInfo.InvariantCulture) == Convert.ToDecimal(rhs, CultureInfo.InvariantCulture);
			}
			return lhs.Equals(rhs);
		}

		// Unboxes any number (fractions are truncated) or numeric string as an int.
		public static int UnboxInt32(object value) {
			if (value is int) return (int)value;
			if (value == null) throw new InvalidCastException("Cannot unbox null as Int32.");
			if (value is string) {
				string text = ((string)value).Trim();
				int result;
				if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) return result;
				return (int)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
			}
			return (int)Coerce(value, typeof(int));
		}

		// Converts value to type: the same instance when it already fits, numeric and enum
		// conversions, ToString for string, truthiness for bool, else a user-defined conversion.
		public static object Coerce(object value, Type type) {
			if (value == null || type.IsInstanceOfType(value)) return value;
			MethodInfo conversion = FindConversion(value.GetType(), type);
			if (conversion != null) return conversion.Invoke(null, new object[] { value });
			if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (type == typeof(bool)) return ToBool(value);
			if (type.IsEnum) {
				if (value is string) return Enum.Parse(type, (string)value, true);
				return Enum.ToObject(type, Coerce(value, Enum.GetUnderlyingType(type)));
			}
			if (IsNumberType(type) && (IsNumber(value) || value is string || value is char || value is bool || value is Enum)) {
				if (value is Enum) value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
				if (IsFloating(value) && !IsFloatingType(type)) value = Math.Truncate(Convert.ToDouble(value, CultureInfo.InvariantCulture));
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			throw new InvalidCastException("Cannot coerce " + value.GetType().FullName + " to " + type.FullName + ".");
		}

		static bool IsNumber(object value) {
			return IsNumberType(value.GetType());
		}

		static bool IsNumberType(Type type) {
			switch (Type.GetTypeCode(type)) {
				case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
					return !type.IsEnum;
			}
			return false;
		}

		static bool IsFloating(object value) {
			return IsFloatingType(value.GetType());
		}

		static bool IsFloatingType(Type type) {
			return type == typeof(float) || type == typeof(double) || type == typeof(decimal);
		}

		// Finds a static op_Implicit or op_Explicit from one type to the other, declared on either.
		static MethodInfo FindConversion(Type from, Type to) {
			foreach (Type owner in new Type[] { from, to }) {
				foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)) {
					if (m.Name != "op_Implicit" && m.Name != "op_Explicit") continue;
					if (m.ReturnType != to) continue;
					ParameterInfo[] parameters = m.GetParameters();
					if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(from)) return m;
				}
			}
			return null;
		}
	}
}
