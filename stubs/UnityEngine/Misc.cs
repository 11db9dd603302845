// Stand-in for the Unity engine (not the engine): rendering, sound, animation and camera parts as
// plain fields that keep what is set; input, cursor and PlayerPrefs kept in a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class Material
	{
		public Color color = new Color(1, 1, 1);
	}

	public class Renderer : Component
	{
		public Material[] sharedMaterials = { new Material() };
		bool ownMaterials;

		/// <summary>Like the engine, the first use gives this renderer its own copies.</summary>
		public Material[] materials
		{
			get
			{
				if (!ownMaterials)
				{
					sharedMaterials = sharedMaterials.Select(m => new Material { color = m.color }).ToArray();
					ownMaterials = true;
				}
				return sharedMaterials;
			}
		}
		public Material material { get { return materials[0]; } }
	}

	public class Light : Component { public float intensity = 1; }

	public class ParticleSystem : Component
	{
		public int plays;
		public void Play() { plays++; }
	}

	public class Projector : Component { public float orthographicSize = 1; }
	public class AudioClip : Object { }
	public class Texture2D : Object { }
	public class Sprite : Object { }
	public class TextMesh : Component { public string text = ""; }

	public class AudioSource : Component
	{
		public int priority = 128;
		public float pitch = 1;
		public float volume = 1;
		public AudioClip lastPlayed;

		public void PlayOneShot(AudioClip clip) { lastPlayed = clip; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class Animator : Component
	{
		public Dictionary<string, object> parameters { get; } = new Dictionary<string, object>();
		public void SetBool(string name, bool value) { parameters[name] = value; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
	}

	/// <summary>Looks straight down: the screen's centre is the ground point under it, screen x
	/// is world x and screen y world z, at a fixed scale.</summary>
	public class Camera : Component
	{
		public const float ScreenWidth = 800, ScreenHeight = 600, UnitsPerPixel = 0.02f;

		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (screen.x - ScreenWidth / 2) * UnitsPerPixel, c.y - screen.z, c.z + (screen.y - ScreenHeight / 2) * UnitsPerPixel);
		}
	}

	public enum KeyCode { Escape }
	public enum CursorLockMode { None, Locked, Confined }
	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static Texture2D texture;
		public static void SetCursor(Texture2D cursor, Vector2 hotspot, CursorMode mode) { texture = cursor; }
	}

	/// <summary>Holds what the host says is held, and what it pressed or let go for the next frame.</summary>
	public static class Input
	{
		static readonly Dictionary<string, float> held = new Dictionary<string, float>();
		static HashSet<object> thisFrame = new HashSet<object>(), nextFrame = new HashSet<object>();
		public static Vector3 mousePosition;

		public static float GetAxis(string name) { return held.TryGetValue(name, out float v) ? v : 0; }
		public static bool GetButton(string name) { return GetAxis(name) != 0; }
		public static bool GetButtonUp(string name) { return thisFrame.Contains("up " + name); }
		public static bool GetKeyDown(KeyCode key) { return thisFrame.Contains(key); }

		public static void Hold(string name, float value)
		{
			if (GetButton(name) && value == 0) nextFrame.Add("up " + name);
			held[name] = value;
		}

		public static void Press(KeyCode key) { nextFrame.Add(key); }

		internal static void BeginFrame()
		{
			thisFrame = nextFrame;
			nextFrame = new HashSet<object>();
		}

		internal static void Reset()
		{
			held.Clear();
			nextFrame.Clear();
			thisFrame.Clear();
			mousePosition = new Vector3(Camera.ScreenWidth / 2, Camera.ScreenHeight / 2, 0);
		}
	}

	/// <summary>Kept in a file, one key a line; Save writes it and a new run reads it back.</summary>
	public static class PlayerPrefs
	{
		static string path = "playerprefs.txt";
		static Dictionary<string, object> values;

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, object>();
					foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
					{
						string[] parts = line.Split('\t', 3);
						values[parts[1]] = parts[0] == "int" ? int.Parse(parts[2]) : parts[0] == "float" ? float.Parse(parts[2], CultureInfo.InvariantCulture) : (object)parts[2];
					}
				}
				return values;
			}
		}

		/// <summary>Host side: reads the prefs from another file from now on.</summary>
		public static void Open(string file)
		{
			path = file;
			values = null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static int GetInt(string key) { return Values.TryGetValue(key, out object v) && v is int i ? i : 0; }
		public static float GetFloat(string key) { return Values.TryGetValue(key, out object v) && v is float f ? f : 0; }
		public static string GetString(string key) { return Values.TryGetValue(key, out object v) && v is string s ? s : ""; }
		public static void SetInt(string key, int value) { Values[key] = value; }
		public static void SetFloat(string key, float value) { Values[key] = value; }
		public static void SetString(string key, string value) { Values[key] = value; }

		public static void Save()
		{
			File.WriteAllLines(path, Values.Select(p => (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t" + p.Key + "\t"
				+ (p.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : p.Value)));
		}
	}
}
