// Stand-in for the Unity engine's player loop, run headless: lifecycle messages (Awake, OnEnable,
// Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnLevelWasLoaded,
// OnApplicationPause), coroutines, Instantiate, end-of-frame Destroy and level loads. The host
// example and the tests drive it through Engine.frame() and the device calls below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		internal static List<GameObject> gameObjects = new List<GameObject>();
		internal static List<Component> components = new List<Component>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal static bool buildingAsset;
		static string pendingLevel;
		static AsyncOperation pendingLoad;
		static float fixedTimeLeft;

		/// <summary>Seconds of game time a frame lasts before Time.timeScale.</summary>
		public static float frameTime = 0.02f;
		/// <summary>Level names in build order, for Application.loadedLevel.</summary>
		public static List<string> levels = new List<string>();
		/// <summary>Raised after a level's objects are gone, before OnLevelWasLoaded: builds its scene.</summary>
		public static event Action<string> levelLoading;
		/// <summary>Everything Debug writes (message, stack trace, type).</summary>
		public static event Action<string, string, LogType> logged;
		/// <summary>Each URL Application.OpenURL opens.</summary>
		public static event Action<string> urlOpened;
		public static bool quitRequested { get; internal set; }

		/// <summary>Destroys every object and forgets all state, for a fresh start in the same process.</summary>
		public static void reset() {
			foreach (GameObject go in gameObjects.ToArray()) if (go.transform.parent == null) destroyNow(go);
			gameObjects.Clear(); components.Clear(); coroutines.Clear(); pendingDestroys.Clear();
			pendingLevel = null; pendingLoad = null; quitRequested = false; fixedTimeLeft = 0;
			levelLoading = null; logged = null; urlOpened = null;
			Time.reset(); Input.reset(); Application.reset(); PlayerPrefs.reset(); Resources.reset();
			GUI.reset();
		}

		/// <summary>Runs one frame of the player loop.</summary>
		public static void frame() {
			Time.frameCount++;
			Time.unscaledDeltaTime = frameTime;
			Time.deltaTime = frameTime * Time.timeScale;
			Time.realtimeSinceStartup += frameTime;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
			startPending();
			fixedTimeLeft += Time.deltaTime;
			float frameDelta = Time.deltaTime;
			// Every fixed step that fits in the accumulated time runs this frame, with no cap such
			// as Unity's Time.maximumDeltaTime, so a long frameTime runs many FixedUpdate calls in
			// a row.
			while (fixedTimeLeft >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0) {
				fixedTimeLeft -= Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				broadcast("FixedUpdate");
				foreach (Rigidbody body in liveObjects(typeof(Rigidbody))) body.step(Time.fixedDeltaTime);
				resumeCoroutines(c => c.waitingFor is WaitForFixedUpdate);
			}
			Time.deltaTime = frameDelta;
			startPending();
			broadcast("Update");
			resumeCoroutines(c => c.waitingFor == null || (c.waitingFor is WaitForSeconds && Time.time >= c.resumeAt)
				|| (c.waitingFor is Coroutine && ((Coroutine)c.waitingFor).done)
				|| (c.waitingFor is AsyncOperation && ((AsyncOperation)c.waitingFor).isDone)
				|| (c.waitingFor is WWW && ((WWW)c.waitingFor).isDone));
			broadcast("LateUpdate");
			// OnGUI runs once per frame here, unlike Unity, which calls it at least for layout and
			// repaint and again for each input event.
			broadcast("OnGUI");
			resumeCoroutines(c => c.waitingFor is WaitForEndOfFrame);
			endOfFrame();
			Input.endFrame();
		}

		public static void frames(int count) { for (int i = 0; i < count && !quitRequested; i++) frame(); }

		/// <summary>Runs frames until the given seconds of game time have passed.</summary>
		public static void run(float seconds) {
			float end = Time.time + seconds;
			while (Time.time < end && !quitRequested) frame();
		}

		/// <summary>The device sends the app to the background (true) or back (false).</summary>
		public static void pause(bool paused) { broadcast("OnApplicationPause", paused); }

		/// <summary>The finger or mouse is at a screen point, pressed or not; Input reads it from the next frame.</summary>
		public static void setMouse(Vector3 position, bool pressed) {
			Input.mousePosition = position;
			Input.buttons[0] = pressed;
		}
		public static void setKey(KeyCode key, bool held) {
			if (held) Input.keys.Add(key); else Input.keys.Remove(key);
		}
		public static void setTouches(params Touch[] touches) {
			Input.touches.Clear();
			Input.touches.AddRange(touches);
		}

		internal static void log(string message, string stackTrace, LogType type) {
			if (logged != null) logged(message, stackTrace, type);
			Application.log(message, stackTrace, type);
		}
		internal static void openUrl(string url) { if (urlOpened != null) urlOpened(url); }

		internal static void loadLevel(string name, AsyncOperation operation) {
			pendingLevel = name;
			pendingLoad = operation;
		}

		// ---- object registry ----

		internal static List<GameObject> liveGameObjects() {
			return gameObjects.FindAll(go => !go.destroyed && go.activeInHierarchy);
		}

		internal static List<Object> liveObjects(Type type) {
			List<Object> found = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type)) {
				foreach (GameObject go in liveGameObjects()) found.Add(go);
				return found;
			}
			foreach (Component c in components.ToArray())
				if (!c.destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) found.Add(c);
			return found;
		}

		internal static void componentAdded(Component c) {
			if (c.gameObject.asset) return;
			components.Add(c);
			if (c.gameObject.activeInHierarchy) awaken(c);
		}

		static void awaken(Component c) {
			Behaviour b = c as Behaviour;
			if (b == null || b.awoken || c.destroyed) return;
			b.awoken = true;
			send(b, "Awake");
			if (b.enabledFlag && !c.destroyed) send(b, "OnEnable");
		}

		internal static void activationChanged(GameObject go, bool nowActive) {
			if (go.asset) return;
			List<Component> all = new List<Component>();
			gather(go, all);
			foreach (Component c in all) {
				Behaviour b = c as Behaviour;
				if (b == null || c.destroyed) continue;
				if (nowActive) {
					if (!b.awoken) awaken(b);
					else if (b.enabledFlag) send(b, "OnEnable");
				} else if (b.awoken) {
					if (b.enabledFlag) send(b, "OnDisable");
					MonoBehaviour m = b as MonoBehaviour;
					if (m != null) stopCoroutines(m, r => true);
				}
			}
		}

		static void gather(GameObject go, List<Component> all) {
			all.AddRange(go.components);
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) gather(child.gameObject, all);
		}

		// ---- messages ----

		internal static MethodInfo findMethod(Type type, string name, int argCount) {
			string key = type.FullName + ":" + name + ":" + argCount;
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name == name && m.GetParameters().Length <= argCount && !m.IsGenericMethodDefinition) {
						if (found == null || m.GetParameters().Length > found.GetParameters().Length) found = m;
					}
				}
			}
			methods[key] = found;
			return found;
		}

		/// <summary>Calls a message on one component; an exception is logged, as Unity does.</summary>
		public static void send(Component target, string message, params object[] args) {
			MethodInfo m = findMethod(target.GetType(), message, args.Length);
			if (m == null) return;
			object[] used = new object[m.GetParameters().Length];
			Array.Copy(args, used, used.Length);
			object result;
			try {
				result = m.Invoke(target, used);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && target is MonoBehaviour) startCoroutine((MonoBehaviour)target, routine, message);
		}

		/// <summary>Calls a message on every enabled behaviour of an active object.</summary>
		public static void broadcast(string message, params object[] args) {
			foreach (Component c in components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed || !b.awoken || !b.enabledFlag || !b.gameObject.activeInHierarchy) continue;
				if (message != "OnApplicationPause" && message != "OnLevelWasLoaded" && message != "OnApplicationQuit" && !b.started) continue;
				send(b, message, args);
			}
		}

		static void startPending() {
			foreach (Component c in components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.started || b.destroyed || !b.awoken || !b.enabledFlag || !b.gameObject.activeInHierarchy) continue;
				b.started = true;
				send(b, "Start");
			}
		}

		// ---- coroutines ----

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
			Coroutine c = new Coroutine();
			c.owner = owner; c.routine = routine; c.methodName = methodName;
			if (routine == null) { c.done = true; return c; }
			c.stack.Push(routine);
			coroutines.Add(c);
			step(c);
			return c;
		}

		internal static void stopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.owner == (object)owner && which(c)) { c.done = true; coroutines.Remove(c); }
			}
		}

		static void resumeCoroutines(Predicate<Coroutine> ready) {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done || !ready(c)) continue;
				if (c.owner.destroyed) { c.done = true; coroutines.Remove(c); continue; }
				step(c);
			}
		}

		static void step(Coroutine c) {
			while (c.stack.Count > 0 && !c.done) {
				IEnumerator top = c.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					more = false;
					c.stack.Clear();
				}
				if (!more) { if (c.stack.Count > 0) c.stack.Pop(); continue; }
				object current = top.Current;
				if (current is IEnumerator) { c.stack.Push((IEnumerator)current); continue; }
				c.waitingFor = current;
				if (current is WaitForSeconds) c.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
				if (current is Coroutine && ((Coroutine)current).done) continue;
				return;
			}
			c.done = true;
			coroutines.Remove(c);
		}

		// ---- destroy, level loads ----

		internal static void scheduleDestroy(Object o, float when) {
			pendingDestroys.Add(new KeyValuePair<Object, float>(o, when));
		}

		internal static void destroyNow(Object o) {
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform.children.ToArray()) destroyNow(child.gameObject);
				// As in Unity, the object's components are all still there while each is told it goes.
				foreach (Component c in go.components.ToArray()) farewell(c);
				foreach (Component c in go.components.ToArray()) destroyComponent(c);
				if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				gameObjects.Remove(go);
				return;
			}
			Component comp = o as Component;
			if (comp != null) {
				// Unity refuses to destroy a Transform and logs an error; the stub destroys the
				// whole object instead.
				if (comp is Transform) { destroyNow(comp.gameObject); return; }
				destroyComponent(comp);
				comp.gameObject.components.Remove(comp);
				return;
			}
			o.destroyed = true;
		}

		static void farewell(Component c) {
			Behaviour b = c as Behaviour;
			if (b != null && b.awoken && !b.farewelled && !c.gameObject.asset) {
				b.farewelled = true;
				if (b.enabledFlag && c.gameObject.activeInHierarchy) send(b, "OnDisable");
				send(b, "OnDestroy");
			}
		}

		static void destroyComponent(Component c) {
			farewell(c);
			MonoBehaviour m = c as MonoBehaviour;
			if (m != null) stopCoroutines(m, r => true);
			c.destroyed = true;
			components.Remove(c);
		}

		static void endOfFrame() {
			foreach (KeyValuePair<Object, float> d in pendingDestroys.ToArray()) {
				if (d.Value > Time.time) continue;
				pendingDestroys.Remove(d);
				destroyNow(d.Key);
			}
			if (pendingLevel == null) return;
			string level = pendingLevel;
			AsyncOperation operation = pendingLoad;
			pendingLevel = null; pendingLoad = null;
			foreach (GameObject go in gameObjects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.kept) destroyNow(go);
			Application.loadedLevelName = level;
			Time.timeSinceLevelLoad = 0;
			if (levelLoading != null) levelLoading(level);
			if (operation != null) operation.isDone = true;
			broadcast("OnLevelWasLoaded", Application.loadedLevel);
		}

		// ---- Instantiate ----

		internal static Object instantiate(Object original, Vector3? position, Quaternion? rotation) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
			// Unity clones other objects too, such as materials; here the same instance is
			// returned.
			if (source == null) return original;
			Dictionary<object, object> map = new Dictionary<object, object>();
			bool wasBuilding = buildingAsset;
			buildingAsset = true;
			GameObject copy = cloneTree(source, map);
			buildingAsset = wasBuilding;
			foreach (KeyValuePair<object, object> pair in map) {
				Component from = pair.Key as Component;
				if (from != null) copyFields(from, (Component)pair.Value, map);
			}
			copy.name = source.name + "(Clone)";
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (!wasBuilding) goLive(copy);
			return original is Component ? map[original] as Object : copy;
		}

		static GameObject cloneTree(GameObject source, Dictionary<object, object> map) {
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag; copy.layer = source.layer; copy.activeFlag = source.activeFlag;
			map[source] = copy;
			map[source.transform] = copy.transform;
			Transform t = copy.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component cc = copy.AddComponent(c.GetType());
				map[c] = cc;
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)cc).enabledFlag = b.enabledFlag;
			}
			foreach (Transform child in source.transform.children) {
				if (child.destroyed) continue;
				cloneTree(child.gameObject, map).transform.SetParent(t, false);
			}
			return copy;
		}

		static void goLive(GameObject go) {
			go.asset = false;
			gameObjects.Add(go);
			foreach (Component c in go.components) components.Add(c);
			foreach (Transform child in go.transform.children) goLive(child.gameObject);
			if (go.transform.parent == null) {
				List<Component> all = new List<Component>();
				gather(go, all);
				if (go.activeFlag) foreach (Component c in all) awaken(c);
			}
		}

		// Copies what Unity would serialize: public fields that are not [NonSerialized] and
		// fields marked [SerializeField], down to the engine's own base classes.
		internal static void copyFields(object from, object to, Dictionary<object, object> map) {
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!serialized(f)) continue;
					object value = copyValue(f.GetValue(from), map);
					if (value != unserializable) f.SetValue(to, value);
				}
			}
		}

		static bool serialized(FieldInfo f) {
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		// Unity keeps no copy of a class that is not [Serializable]: the clone keeps its own.
		static readonly object unserializable = new object();

		static object copyValue(object value, Dictionary<object, object> map) {
			if (value == null) return null;
			object mapped;
			if (value is Object) return map.TryGetValue(value, out mapped) ? mapped : value;
			Type type = value.GetType();
			// Delegates are shared by reference, unlike Unity, which does not serialize delegate
			// fields, so its clone keeps its own value.
			if (type.IsValueType || value is string || value is Delegate) return value;
			if (type.IsArray) {
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++) {
					object item = copyValue(source.GetValue(i), map);
					copy.SetValue(item == unserializable ? null : item, i);
				}
				return copy;
			}
			if (value is IList && type.IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) {
					object itemCopy = copyValue(item, map);
					copy.Add(itemCopy == unserializable ? null : itemCopy);
				}
				return copy;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null) {
				object copy = Activator.CreateInstance(type);
				copyFields(value, copy, map);
				return copy;
			}
			return unserializable;
		}
	}
}
