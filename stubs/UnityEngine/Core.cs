// Stand-in for the Unity engine (not the engine): objects, components, transforms, the frame
// loop with messages sent by name, scenes, time, logging and quitting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = Gone(a), bNull = Gone(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		static bool Gone(Object o) { return (object)o == null || o.destroyed || (o is Component c && c.owner.destroyed); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			return Instantiate(original, source.transform.position, source.transform.rotation);
		}

		/// <summary>Copies the object with its children and components; references into the
		/// original's hierarchy point at the copy's parts, as the engine does for prefabs.</summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CloneTree(source, map);
			copy.name = source.name + "(Clone)";
			copy.transform.localPosition = position;
			copy.transform.localRotation = rotation;
			foreach (var pair in map.ToArray())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			copy.SetActive(source.activeSelf);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			foreach (Component c in source.components.Skip(1))
			{
				map[c] = copy.AddComponent(c.GetType());
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
			{
				// Copies only public instance fields, down to Component. Unlike Unity, private
				// fields marked [SerializeField] are not copied and keep the new component's own
				// values.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					f.SetValue(to, MapValue(f.GetValue(from), map));
				}
			}
		}

		static object MapValue(object value, Dictionary<object, object> map)
		{
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(MapValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			return value != null && map.TryGetValue(value, out object mapped) ? mapped : value;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0); }

		/// <summary>Takes effect at the end of the frame in which t seconds have passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			// Only a live GameObject is queued. A component passed here is left in place, unlike
			// Unity, which removes that component.
			if (obj is GameObject go && go != null)
			{
				Engine.destroyQueue.Add((go, Time.time + t));
			}
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene = true;
		public string tag = "Untagged";
		public int layer;
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject(string name = "New Game Object")
		{
			this.name = name;
			AddComponent(typeof(Transform));
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Only sets the flag: no OnEnable or OnDisable is sent, unlike Unity.
		/// </summary>
		public void SetActive(bool value) { activeSelf = value; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			// Awake is called at once, on an inactive object too. Unity defers Awake until the
			// object becomes active.
			c.Awake();
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public static GameObject Find(string name)
		{
			// Matches the exact name only; Unity also accepts a path such as Parent/Child.
			return Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag no object has gives an empty array here, while Unity throws for a tag that is
			// not defined.
			return Engine.objects.Where(o => o.activeInHierarchy && o.tag == tag).ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public override string name { get { return owner.name; } set { owner.name = value; } }

		internal virtual void Awake() { }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T found = t.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }

		public void LookAt(Vector3 point, Vector3 up) { rotation = Quaternion.LookRotation(point - position, up); }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
	}

	public static class Time
	{
		/// <summary>
		/// Always the fixed 0.02 seconds of one Engine.Step, while Unity's varies from frame to
		/// frame.
		/// </summary>
		public static float deltaTime { get { return Engine.FixedStep; } }
		public static float time { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		/// <summary>
		/// Draws nothing in this stub; in Unity it draws the line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
	}

	public static class Application
	{
		public static int loadedLevel { get; internal set; }

		/// <summary>Sends OnApplicationQuit to every behaviour and ends the run.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour b in Engine.Behaviours()) Engine.Invoke(b, "OnApplicationQuit");
			Engine.quit = true;
		}
	}

	/// <summary>The stand-in's host side: the frame, scene builders, prefabs and the state the
	/// example and the tests drive. Not part of the engine's API.</summary>
	public static class Engine
	{
		public const float FixedStep = 0.02f;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<(GameObject go, float due)> destroyQueue = new List<(GameObject, float)>();
		static readonly Dictionary<string, (int index, Action build)> scenes = new Dictionary<string, (int, Action)>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static string pendingScene;
		public static bool quit;
		public static readonly List<string> errors = new List<string>();

		public static IEnumerable<GameObject> Objects { get { return objects.Where(o => o.activeInHierarchy).ToList(); } }

		public static void RegisterScene(string name, int index, Action build) { scenes[name] = (index, build); }

		/// <summary>Takes the object and its children out of the scene, to serve as a prefab.</summary>
		public static void MakePrefab(GameObject go)
		{
			go.inScene = false;
			objects.Remove(go);
			foreach (Transform child in go.transform.children) MakePrefab(child.gameObject);
		}

		public static void LoadScene(string name) { pendingScene = name; }

		/// <summary>Forgets every object, the network and the input: a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects) go.destroyed = true;
			objects.Clear();
			destroyQueue.Clear();
			pendingScene = null;
			quit = false;
			errors.Clear();
			Networking.NetworkServer.Reset();
			Input.Reset();
		}

		internal static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
		}

		/// <summary>One frame: Start, FixedUpdate, physics, Update, SyncVar hooks, then due destroys
		/// and a pending scene change.</summary>
		public static void Step()
		{
			Input.BeginFrame();
			foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
			{
				b.started = true;
				Invoke(b, "Start");
			}
			foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) Invoke(b, "FixedUpdate");
			Physics.Step();
			foreach (MonoBehaviour b in Behaviours().Where(b => b.started)) Invoke(b, "Update");
			foreach (var nb in Behaviours().OfType<Networking.NetworkBehaviour>().Where(b => b.started)) nb.CheckSyncVars();
			Time.time += FixedStep;
			foreach (var entry in destroyQueue.Where(e => e.due <= Time.time + FixedStep / 2).ToList())
			{
				destroyQueue.Remove(entry);
				DestroyNow(entry.go);
			}
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				foreach (GameObject go in objects.Where(o => o.transform.parent == null && o.GetComponent<Networking.NetworkManager>() == null).ToList()) DestroyNow(go);
				Application.loadedLevel = scenes[name].index;
				scenes[name].build();
				Networking.NetworkServer.SceneLoaded();
			}
		}

		public static void Run(float seconds)
		{
			for (int i = 0; i < Math.Round(seconds / FixedStep) && !quit; i++) Step();
		}

		static void DestroyNow(GameObject go)
		{
			if (go.destroyed) return;
			foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => b.started)) Invoke(b, "OnDestroy");
			go.destroyed = true;
			go.transform.parent?.children.Remove(go.transform);
			objects.Remove(go);
		}

		internal static void Send(GameObject go, string message, params object[] args)
		{
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList()) Invoke(b, message, args);
		}

		/// <summary>Calls the named method, private or public, if the behaviour has one; an
		/// exception is printed and the frame goes on, as in the engine.</summary>
		public static void Invoke(object target, string message, params object[] args)
		{
			Type type = target.GetType();
			if (!methods.TryGetValue((type, message), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
				}
				methods[(type, message)] = method;
			}
			try
			{
				method?.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				string error = type.Name + "." + message + ": " + e.InnerException.GetType().Name + ": " + e.InnerException.Message;
				errors.Add(error);
				Console.WriteLine("Error in " + error);
			}
		}
	}
}
