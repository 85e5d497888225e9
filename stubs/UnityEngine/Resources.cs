// Stand-in for the Unity engine's Resources: Load finds the project's Resources folder next to
// the program. "Name.prefab" is a plain JSON description of a prefab (name, tag, layer, active,
// position, scale, components with their field values, children); any other file is a TextAsset.
// Anything else is not there and loads as null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public class TextAsset : Object {
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	public static class Resources {
		public static string path = Path.Combine(AppContext.BaseDirectory, "Resources");
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string name) { return Load(name, typeof(Object)); }
		public static T Load<T>(string name) where T : Object { return Load(name, typeof(T)) as T; }
		public static Object Load(string name, Type type) {
			Object found;
			// The cache is keyed by name alone, and read ignores the type asked for. The first
			// file found for a name is kept: a .prefab before anything else, then whichever Name.*
			// file Directory.GetFiles lists first. A later request for another type then gives
			// null. Unity instead picks, among assets that share a name, the one of the type asked
			// for.
			if (!loaded.TryGetValue(name, out found)) {
				found = read(name);
				loaded[name] = found;
			}
			return found != null && type.IsInstanceOfType(found) ? found : null;
		}

		static Object read(string name) {
			string prefab = Path.Combine(path, name + ".prefab");
			if (File.Exists(prefab)) return Prefab.build(File.ReadAllText(prefab), Path.GetFileName(name));
			string dir = Path.GetDirectoryName(Path.Combine(path, name));
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(name) + ".*")) {
				TextAsset asset = new TextAsset();
				asset.name = Path.GetFileName(name);
				asset.bytes = File.ReadAllBytes(file);
				asset.text = File.ReadAllText(file);
				return asset;
			}
			return null;
		}

		internal static void reset() { loaded.Clear(); }
	}

	/// <summary>Builds a prefab (an inactive template outside the scene) from its JSON description.</summary>
	public static class Prefab {
		static Dictionary<string, Type> types = new Dictionary<string, Type>();

		public static GameObject build(string json, string defaultName) {
			bool wasBuilding = Engine.buildingAsset;
			Engine.buildingAsset = true;
			try {
				JsonElement root = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).RootElement;
				List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
				GameObject go = node(root, defaultName, fields);
				foreach (KeyValuePair<Component, JsonElement> f in fields) {
					foreach (JsonProperty p in f.Value.EnumerateObject()) setMember(f.Key, p.Name, p.Value, go);
				}
				return go;
			} finally {
				Engine.buildingAsset = wasBuilding;
			}
		}

		static GameObject node(JsonElement e, string defaultName, List<KeyValuePair<Component, JsonElement>> fields) {
			JsonElement v;
			GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : defaultName);
			if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
			if (e.TryGetProperty("layer", out v)) go.layer = v.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(v.GetString()) : v.GetInt32();
			if (e.TryGetProperty("active", out v)) go.activeFlag = v.GetBoolean();
			if (e.TryGetProperty("position", out v)) go.transform.localPosition = (Vector3)convert(v, typeof(Vector3), go);
			if (e.TryGetProperty("scale", out v)) go.transform.localScale = (Vector3)convert(v, typeof(Vector3), go);
			if (e.TryGetProperty("components", out v)) {
				foreach (JsonProperty c in v.EnumerateObject()) {
					Type t = findType(c.Name);
					if (t == null) throw new Exception("Prefab " + go.name + ": no component type " + c.Name);
					fields.Add(new KeyValuePair<Component, JsonElement>(go.AddComponent(t), c.Value));
				}
			}
			if (e.TryGetProperty("children", out v)) {
				foreach (JsonElement child in v.EnumerateArray()) node(child, "GameObject", fields).transform.SetParent(go.transform, false);
			}
			return go;
		}

		public static Type findType(string name) {
			Type found;
			if (types.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = a.GetType(name) ?? a.GetType("UnityEngine." + name);
				if (t != null) { found = t; break; }
			}
			types[name] = found;
			return found;
		}

		static void setMember(object target, string name, JsonElement value, GameObject root) {
			Type type = target.GetType();
			FieldInfo f = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) { f.SetValue(target, convert(value, f.FieldType, root)); return; }
			PropertyInfo p = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (p == null) throw new Exception("Prefab " + root.name + ": " + type.Name + " has no member " + name);
			p.SetValue(target, convert(value, p.PropertyType, root));
		}

		// Numbers, bools and strings as they are; enums by name; vectors and colours as arrays;
		// arrays and lists element by element; an engine object as "Resources:Name" or a path
		// below the prefab's root ("." is the root); other classes as objects of field values.
		static object convert(JsonElement v, Type type, GameObject root) {
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(string)) return v.GetString();
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsEnum) return Enum.Parse(type, v.GetString());
			if (type.IsPrimitive) return Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Color32) || type == typeof(Rect)) {
				float[] n = new float[4];
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) n[i++] = (float)x.GetDouble();
				if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
				if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
				if (type == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
				if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
				if (type == typeof(Color32)) return new Color32((byte)n[0], (byte)n[1], (byte)n[2], (byte)(i > 3 ? n[3] : 255));
				return new Color(n[0], n[1], n[2], i > 3 ? n[3] : 1);
			}
			if (typeof(Object).IsAssignableFrom(type)) {
				string reference = v.GetString();
				Object o;
				if (reference.StartsWith("Resources:")) o = Resources.Load(reference.Substring(10));
				else {
					Transform t = reference == "." ? root.transform : root.transform.Find(reference);
					o = t == null ? null : type == typeof(GameObject) ? (Object)t.gameObject : type == typeof(Transform) ? t : t.GetComponent(type);
				}
				if (o is GameObject && typeof(Component).IsAssignableFrom(type)) o = ((GameObject)o).GetComponent(type);
				return o;
			}
			if (type.IsArray) {
				Type e = type.GetElementType();
				Array a = Array.CreateInstance(e, v.GetArrayLength());
				int i = 0;
				foreach (JsonElement x in v.EnumerateArray()) a.SetValue(convert(x, e, root), i++);
				return a;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(convert(x, type.GetGenericArguments()[0], root));
				return list;
			}
			object instance = Activator.CreateInstance(type);
			foreach (JsonProperty p in v.EnumerateObject()) setMember(instance, p.Name, p.Value, root);
			return instance;
		}
	}
}
