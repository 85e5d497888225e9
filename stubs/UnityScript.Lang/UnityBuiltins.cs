// Stand-in for the UnityScript.Lang runtime: the global functions of UnityScript.
using System;
using System.Globalization;

namespace UnityScript.Lang {
	public static class UnityBuiltins {
		// Reads the integer at the start of the text (after spaces and an optional sign), like "12" or "7px".
		public static int parseInt(string value) {
			string text = value == null ? string.Empty : value.Trim();
			int end = 0;
			if (end < text.Length && (text[end] == '-' || text[end] == '+')) end++;
			int digitsStart = end;
			while (end < text.Length && text[end] >= '0' && text[end] <= '9') end++;
			if (end == digitsStart) throw new FormatException("parseInt: no number in \"" + value + "\".");
			return int.Parse(text.Substring(0, end), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
		}
	}
}
