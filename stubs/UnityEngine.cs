// A plain stand-in for the Unity engine, not Unity itself: only the members that src/ calls, plus
// Engine, through which a host does the engine's part (building scenes by name, stepping frames).
// Audio plays nothing, OpenURL prints the address and Debug prints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		/// <summary>
		/// Each component is printed with the default float format, so (30, 0, 0) appears here
		/// where Unity prints fixed decimal places.
		/// </summary>
		public override string ToString () { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public class GameObject {
		List<Component> components = new List<Component> ();
		public bool activeSelf = true;
		public Transform transform;

		public GameObject () {
			Engine.objects.Add (this);
			transform = AddComponent<Transform> ();
		}
		public void SetActive (bool value) { activeSelf = value; }
		/// <summary>
		/// Nothing is called on the new component here, whereas Unity runs Awake on a MonoBehaviour
		/// as soon as it is added.
		/// </summary>
		public T AddComponent<T> () where T : Component, new() {
			T component = new T ();
			component.gameObject = this;
			components.Add (component);
			return component;
		}
		public T GetComponent<T> () where T : Component { return components.OfType<T> ().FirstOrDefault (); }
		internal IEnumerable<MonoBehaviour> behaviours { get { return components.OfType<MonoBehaviour> (); } }
	}

	public class Component {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T> () where T : Component { return gameObject.GetComponent<T> (); }
	}

	public class Transform : Component {
		public Vector3 position;
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		/// <summary>
		/// Returns nothing, where Unity returns a Coroutine handle.
		/// </summary>
		public void StartCoroutine (IEnumerator routine) { Engine.Resume (routine); }
		internal void Call (string method) {
			MethodInfo info = GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info != null)
				info.Invoke (this, null);
		}
	}

	public class Canvas : Behaviour {
	}

	public class AudioClip {
	}

	public class AudioSource : Behaviour {
		public float volume = 1;
		public AudioClip clip;
		public bool loop;
		public void Play () {}
		public void PlayOneShot (AudioClip clip) {}
		public static void PlayClipAtPoint (AudioClip clip, Vector3 position) {}
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	public static class Time {
		public static float timeScale = 1;
		public static float deltaTime;
	}

	public static class Mathf {
		public static int FloorToInt (float f) { return (int)Math.Floor (f); }
	}

	public static class Debug {
		public static void Log (object message) { Console.WriteLine (message); }
		public static void LogError (object message) { Console.Error.WriteLine (message); }
	}

	public static class Input {
		public static bool GetKey (KeyCode key) { return key != KeyCode.None && key == Engine.heldKey; }
	}

	public static class PlayerPrefs {
		/// <summary>
		/// Values are held in memory only and are lost when the process exits, whereas Unity's
		/// PlayerPrefs are saved to disk.
		/// </summary>
		static Dictionary<string, int> ints = new Dictionary<string, int> ();
		public static int GetInt (string key) { int value; return ints.TryGetValue (key, out value) ? value : 0; }
		public static void SetInt (string key, int value) { ints [key] = value; }
	}

	public static class Application {
		static List<string> scenes = new List<string> ();
		public static int loadedLevel = -1;
		public static string loadedLevelName;

		public static void LoadLevel (string name) {
			if (!scenes.Contains (name))
				scenes.Add (name);
			// The index follows the order in which scenes were first loaded, whereas Unity's
			// loadedLevel is the scene's index in the build settings.
			loadedLevel = scenes.IndexOf (name);
			loadedLevelName = name;
			Engine.Load (name);
		}
		public static void LoadLevel (int index) { LoadLevel (scenes [index]); }
		public static void OpenURL (string url) { Console.WriteLine ("OpenURL " + url); }
	}

	/// <summary>
	/// The engine's side for a host: a scene load drops the current scene's objects and asks
	/// sceneBuilder for the new ones; Step runs one frame: Start once before a behaviour's first
	/// Update, then Update, then the coroutines whose wait is over, all in scaled time.
	/// </summary>
	public static class Engine {
		class Routine {
			public IEnumerator body;
			public double until;
		}
		internal static List<GameObject> objects = new List<GameObject> ();
		static List<Routine> routines = new List<Routine> ();
		static double time;
		internal static KeyCode heldKey;
		public static Action<string> sceneBuilder;

		internal static void Load (string name) {
			objects.Clear ();
			routines.Clear ();
			if (sceneBuilder != null)
				sceneBuilder (name);
		}

		internal static void Resume (IEnumerator body) {
			if (!body.MoveNext ())
				return;
			WaitForSeconds wait = body.Current as WaitForSeconds;
			routines.Add (new Routine { body = body, until = time + (wait != null ? wait.seconds : 0) });
		}

		public static void Step (float seconds, KeyCode held = KeyCode.None) {
			heldKey = held;
			Time.deltaTime = seconds * Time.timeScale;
			time += Time.deltaTime;
			foreach (GameObject go in objects.ToArray ()) {
				foreach (MonoBehaviour behaviour in go.behaviours.ToArray ()) {
					if (!objects.Contains (go) || !go.activeSelf || !behaviour.enabled)
						continue;
					if (!behaviour.started) {
						behaviour.started = true;
						behaviour.Call ("Start");
					}
					behaviour.Call ("Update");
				}
			}
			foreach (Routine routine in routines.ToArray ()) {
				if (routines.Contains (routine) && time >= routine.until) {
					routines.Remove (routine);
					Resume (routine.body);
				}
			}
			heldKey = KeyCode.None;
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text;
	}
}
