// Stand-in for SimpleJSON's JSONData: a leaf value (string, number, bool or null).
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SimpleJSON {
	public class JSONData : JSONNode {
		internal enum Kind { String, Number, Bool, Null }

		Kind kind;
		string text;

		// A null string makes a JSON null.
		public JSONData(string value) {
			Set(value == null ? Kind.Null : Kind.String, value);
		}

		public JSONData(int value) {
			Set(Kind.Number, value.ToString(CultureInfo.InvariantCulture));
		}

		// NaN and infinities have no JSON literal, so they are written as strings.
		public JSONData(float value) {
			bool finite = !float.IsNaN(value) && !float.IsInfinity(value);
			Set(finite ? Kind.Number : Kind.String, FormatFloat(value));
		}

		public JSONData(bool value) {
			Set(Kind.Bool, value ? "true" : "false");
		}

		// Written as the string "(x, y, z)" with round-trip floats, read back by AsVector3.
		public JSONData(Vector3 value) {
			Set(Kind.String, "(" + FormatFloat(value.x) + ", " + FormatFloat(value.y) + ", " + FormatFloat(value.z) + ")");
		}

		// Written as the string "RGBA(r, g, b, a)", read back by AsColor32.
		public JSONData(Color32 value) {
			Set(Kind.String, "RGBA(" + value.r + ", " + value.g + ", " + value.b + ", " + value.a + ")");
		}

		internal JSONData(Kind kind, string text) {
			Set(kind, text);
		}

		void Set(Kind kind, string text) {
			this.kind = kind;
			this.text = text ?? "";
		}

		public override string Value {
			get { return text; }
			set { Set(value == null ? Kind.Null : Kind.String, value); }
		}

		public override bool AsBool {
			get { return base.AsBool; }
			set { Set(Kind.Bool, value ? "true" : "false"); }
		}

		internal override bool IsNull {
			get { return kind == Kind.Null; }
		}

		internal override string Text {
			get { return kind == Kind.Null ? null : text; }
		}

		internal override void Write(StringBuilder sb) {
			if (kind == Kind.String) Quote(sb, text);
			else if (kind == Kind.Null) sb.Append("null");
			else sb.Append(text);
		}

		static readonly Regex jsonNumber = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

		// Reads an unquoted token: true/false (any case), null, a number, or else the text itself
		// as a string.
		internal static JSONData FromToken(string token) {
			string lower = token.ToLowerInvariant();
			if (lower == "true" || lower == "false") return new JSONData(lower == "true");
			if (token == "null" || token.Length == 0) return new JSONData((string)null);
			if (jsonNumber.IsMatch(token)) return new JSONData(Kind.Number, token);
			double d;
			if ("+-.0123456789".IndexOf(token[0]) >= 0 && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d) && !double.IsInfinity(d)) {
				return new JSONData(Kind.Number, d.ToString("R", CultureInfo.InvariantCulture));
			}
			return new JSONData(token);
		}

		internal static void Quote(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						// U+2028/9 are escaped too, as the text is pasted into JavaScript.
						if (c < ' ' || c == '\u2028' || c == '\u2029') sb.Append("\\u").Append(((int)c).ToString("x4"));
						else sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
