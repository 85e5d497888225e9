// Stand-in for the Unity engine's built-in components and assets, plain: cameras map screen to
// world orthographically, a Rigidbody moves by its velocity and drag each fixed step (there is no
// collision detection: whoever plays a scene calls OnTriggerEnter / OnCollisionEnter), and
// audio, renderers, particles, animation, textures and the web do nothing that shows.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// ScreenToWorldPoint and WorldToScreenPoint always map as an unrotated orthographic view
	/// centred on the camera, ignoring orthographic, rect and rotation, unlike Unity, which uses
	/// the camera's full projection (depth from p.z for perspective).
	/// </summary>
	public class Camera : Behaviour {
		public bool orthographic = true;
		public float orthographicSize = 512;
		public Rect rect = new Rect(0, 0, 1, 1);
		public Color backgroundColor;
		public float depth;
		public static Camera main {
			get {
				foreach (Object o in Engine.liveObjects(typeof(Camera))) {
					Camera c = (Camera)o;
					if (c.enabled && c.tag == "MainCamera") return c;
				}
				return null;
			}
		}
		public static Camera mainCamera { get { return main; } }
		float unitsPerPixel { get { return 2 * orthographicSize / Screen.height; } }
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unitsPerPixel, c.y + (p.y - Screen.height / 2f) * unitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / unitsPerPixel + Screen.width / 2f, (p.y - c.y) / unitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}

	public class Material : Object {
		public Color color = Color.white;
		public Texture mainTexture;
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material = new Material();
		/// <summary>The drawn mesh's size before the transform's scale.</summary>
		public Vector3 size = Vector3.one;
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, size)); } }
	}
	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer {
		public float time;
	}

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
	}
	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}
	public class SphereCollider : Collider {
		public Vector3 center;
		public float radius = 0.5f;
	}
	public class MeshCollider : Collider {
		public bool convex;
	}

	public class Collision {
		/// <summary>A contact with another collider, made by whoever plays the scene.</summary>
		public Collision(Collider other) { collider = other; }
		public Collider collider { get; private set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.rigidbody; } }
		public ContactPoint[] contacts = new ContactPoint[0];
	}
	public struct ContactPoint {
		public Vector3 point;
		public Vector3 normal;
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float drag;
		public float angularDrag = 0.05f;
		public float mass = 1;
		public bool isKinematic;
		public void WakeUp() { }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode) {
			switch (mode) {
				case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}
		/// <summary>
		/// No gravity is applied and angularVelocity never turns the transform, unlike Unity, whose
		/// non-kinematic bodies fall under Physics.gravity by default and rotate.
		/// </summary>
		internal void step(float dt) {
			if (isKinematic) return;
			transform.position += velocity * dt;
			velocity *= Mathf.Clamp01(1 - drag * dt);
			angularVelocity *= Mathf.Clamp01(1 - angularDrag * dt);
		}
	}

	public struct RaycastHit {
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class QualitySettings {
		public static int masterTextureLimit;
	}

	public static class Physics {
		// Nothing is ever hit: the stand-in has no collision detection.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float distance, int layerMask) {
			hit = new RaycastHit();
			return false;
		}
	}

	public struct LayerMask {
		// The game's code uses two of its layers by number: State.apply puts available gems on 11
		// (Gem's Metallic) and taken ones on 9 (Gem's Disabled).
		static List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "Disabled", "", "Metallic" };
		// A layer name not yet known gets the next free user layer.
		public static int NameToLayer(string name) {
			if (string.IsNullOrEmpty(name)) return -1;
			int i = names.IndexOf(name);
			if (i >= 0) return i;
			// Unlike Unity, which returns -1 for a name with no layer, the stub invents one.
			names.Add(name);
			return names.Count - 1;
		}
	}

	public class AudioClip : Object {
		public float length;
	}
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop or Pause, unlike Unity, where it turns false once a
		/// non-looping clip has finished.
		/// </summary>
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public float time;
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public class Animation : Behaviour {
		public bool isPlaying { get; private set; }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string name) { return Play(); }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component {
		public bool isPlaying { get; private set; }
		public float emissionRate;
		public float startSpeed;
		public float duration = 1;
		public Color startColor = Color.white;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class Light : Behaviour {
		public Color color = Color.white;
		public float intensity = 1;
	}

	public class Texture : Object {
		public int width, height;
	}
	public enum TextureFormat { ARGB32, RGB24, RGBA32 }
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public void ReadPixels(Rect source, int x, int y) { }
		public void Apply() { }
		/// <summary>
		/// No pixels are kept: GetPixels gives all-zero colours whatever was set or read, unlike
		/// Unity's textures.
		/// </summary>
		public Color[] GetPixels(int x, int y, int width, int height) { return new Color[width * height]; }
		public void SetPixels(Color[] colors) { }
		public void SetPixel(int x, int y, Color color) { }
		public Color GetPixelBilinear(float u, float v) { return Color.clear; }
		public byte[] EncodeToPNG() { return new byte[0]; }
	}

	public class WWWForm {
		public void AddField(string field, string value) { }
		public void AddBinaryData(string field, byte[] data) { }
	}
	// The machine has no network for the game: every request is done at once with an error.
	public class WWW {
		public WWW(string url) { this.url = url; }
		public WWW(string url, WWWForm form) : this(url) { }
		public string url { get; private set; }
		public bool isDone { get { return true; } }
		public string error { get { return "no network: " + url; } }
		public string text { get { return ""; } }
		public byte[] bytes { get { return new byte[0]; } }
		public void LoadImageIntoTexture(Texture2D texture) { }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }
	public static class Handheld {
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode control, FullScreenMovieScalingMode scaling) { return true; }
		public static void ClearShaderCache() { }
	}

	/// <summary>A Java object on the device; the stand-in tells whoever listens what it is asked.</summary>
	public class AndroidJavaObject : IDisposable {
		public static event Action<AndroidJavaObject, string, object[]> called;
		public string className { get; private set; }
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void Call(string method, params object[] args) { if (called != null) called(this, method, args); }
		public void Dispose() { }
	}
}
