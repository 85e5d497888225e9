// Stand-in for SimpleJSON's JSON class: JSON.Parse turns JSON text into nodes.
// It is lenient the way the game's hand-built JSON needs: unquoted tokens are read as
// true/false (any case), null, a number or else a string, and stray commas are skipped.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON {
	public static class JSON {
		// Empty text gives null; broken structure (an unclosed string, object or array) throws
		// a FormatException.
		public static JSONNode Parse(string text) {
			if (text == null) return null;
			Parser parser = new Parser(text);
			parser.SkipSpace();
			if (parser.AtEnd) return null;
			return parser.ReadValue(true);
		}

		class Parser {
			string s;
			int pos;

			public Parser(string s) {
				this.s = s;
			}

			public bool AtEnd {
				get { return pos >= s.Length; }
			}

			public void SkipSpace() {
				while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
			}

			Exception Error(string what) {
				return new FormatException("JSON: " + what + " at position " + pos);
			}

			char Next(string inside) {
				SkipSpace();
				if (AtEnd) throw Error("unterminated " + inside);
				return s[pos];
			}

			public JSONNode ReadValue(bool topLevel) {
				SkipSpace();
				if (AtEnd) return new JSONData((string)null);
				char c = s[pos];
				if (c == '{') return ReadObject();
				if (c == '[') return ReadArray();
				if (c == '"') return new JSONData(ReadString());
				// At the top level an unquoted value runs to the end of the text.
				int start = pos;
				if (topLevel) pos = s.Length;
				else while (pos < s.Length && s[pos] != ',' && s[pos] != '}' && s[pos] != ']') pos++;
				return JSONData.FromToken(s.Substring(start, pos - start).Trim());
			}

			JSONClass ReadObject() {
				JSONClass obj = new JSONClass();
				pos++;
				while (true) {
					char c = Next("object");
					if (c == '}') {
						pos++;
						return obj;
					}
					if (c == ',') {
						pos++;
						continue;
					}
					string key;
					if (c == '"') {
						key = ReadString();
					} else {
						int start = pos;
						while (pos < s.Length && s[pos] != ':' && s[pos] != ',' && s[pos] != '}') pos++;
						key = s.Substring(start, pos - start).Trim();
					}
					if (Next("object") != ':') throw Error("expected ':' after key \"" + key + "\"");
					pos++;
					Next("object");
					obj[key] = ReadValue(false);
					c = Next("object");
					if (c == ',') pos++;
					else if (c != '}') throw Error("unexpected '" + c + "' in object");
				}
			}

			JSONArray ReadArray() {
				JSONArray array = new JSONArray();
				pos++;
				while (true) {
					char c = Next("array");
					if (c == ']') {
						pos++;
						return array;
					}
					if (c == ',') {
						pos++;
						continue;
					}
					array.Add(ReadValue(false));
					c = Next("array");
					if (c == ',') pos++;
					else if (c != ']') throw Error("unexpected '" + c + "' in array");
				}
			}

			string ReadString() {
				StringBuilder sb = new StringBuilder();
				pos++;
				while (true) {
					if (AtEnd) throw Error("unterminated string");
					char c = s[pos++];
					if (c == '"') return sb.ToString();
					if (c != '\\') {
						sb.Append(c);
						continue;
					}
					if (AtEnd) throw Error("unterminated string");
					char e = s[pos++];
					switch (e) {
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'u':
							int code;
							if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) throw Error("bad \\u escape");
							sb.Append((char)code);
							pos += 4;
							break;
						default: sb.Append(e); break;
					}
				}
			}
		}
	}
}
