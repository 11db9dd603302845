// Stand-in for the Unity engine's UI and audio mixer (not the engine): plain fields that keep
// what is set; the mixer keeps each level so the host can show it.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Text : Behaviour { public string text = ""; }
	public class InputField : Behaviour { public string text = ""; }
	public class Slider : Behaviour { public float value = 1; }
	public class Toggle : Behaviour { public bool isOn; }
	public class Button : Behaviour { public bool interactable = true; }
	public class Image : Behaviour { public Sprite sprite; }
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		public readonly SortedDictionary<string, float> levels = new SortedDictionary<string, float>();
		public bool SetFloat(string name, float value) { levels[name] = value; return true; }
	}
}
