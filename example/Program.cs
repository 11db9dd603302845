// The game's start: plays the host's part. It builds the scenes (Scenes.cs), loads the menu and
// reads commands from standard input, one a line, wiring the buttons and fields as the scenes
// would, feeding input, running frames and printing what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Host
{
	/// <summary>
	/// Start runs once. After that, each line read is one command, until Engine.quit is set (as
	/// Application.Quit does) or standard input ends and ReadLine gives null.
	/// </summary>
	public static void Main()
	{
		Start();
		string line;
		while (!Engine.quit && (line = Console.ReadLine()) != null) Command(line);
	}

	/// <summary>A fresh engine with the menu loaded and started; prefs from the given file.</summary>
	public static void Start(string prefsFile = null)
	{
		// Reset comes first so that a second Start in the same process begins with no objects,
		// errors, network or input left over. The prefs file is opened only after it.
		Engine.Reset();
		if (prefsFile != null) PlayerPrefs.Open(prefsFile);
		// Setup registers the scenes and builds the prefabs, and LoadScene only marks Menu as
		// pending. The first Step finds no behaviours and ends by building the menu. The second
		// runs Start on the menu's behaviours, so the menu is live when this returns.
		Scenes.Setup();
		Engine.LoadScene("Menu");
		Engine.Step();
		Engine.Step();
	}

	/// <summary>
	/// Looks only at active objects, in creation order, and returns the first component of type T.
	/// It gives null when no active object has one, which is how Do tells which scene is loaded.
	/// </summary>
	public static T Find<T>() where T : Component
	{
		return Engine.Objects.Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
	}

	/// <summary>The second client's player, if one has joined.</summary>
	public static GameObject Remote()
	{
		// Picks the first active object tagged Player whose NetworkIdentity is not the local
		// player's. It is null while only the local player exists.
		return GameObject.FindGameObjectsWithTag("Player").FirstOrDefault(p => !p.GetComponent<NetworkIdentity>().isLocalPlayer);
	}

	public static void Command(string line)
	{
		// Empty entries are dropped, so runs of spaces give no empty words. A command with too few
		// words throws IndexOutOfRangeException on words[1] or words[2], and a bad number throws
		// FormatException. Both end in the catch below.
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try
		{
			if (words.Length == 0) return;
			if (!Do(words, line)) Console.WriteLine("Not understood: " + line.Trim() + " (see shared/jobs.md for the commands)");
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is NullReferenceException)
		{
			Console.WriteLine("Not understood: " + line.Trim() + " (" + e.Message + ")");
		}
	}

	static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

	static bool Do(string[] words, string line)
	{
		// Both are looked up afresh for every command. A scene change destroys the menu's root, so
		// in the arena menu is null and hud is set.
		MainMenu menu = Find<MainMenu>();
		HUDManager hud = Find<HUDManager>();
		switch (words[0])
		{
			case "type":
				if (menu == null) return false;
				// Finds where the field name ends, searching after the word type, and keeps the
				// rest of the raw line after one space, inner spaces included. For "type Nickname
				// Ann  Lee", end is 13 and text is "Ann  Lee". With nothing after the name, end
				// equals the length and text is empty.
				int end = line.IndexOf(words[1], line.IndexOf("type") + 4) + words[1].Length;
				string text = end < line.Length ? line.Substring(end + 1) : "";
				// The field is chosen by its object's name, ignoring case, so "type timelimit 5"
				// sets the TimeLimit field. An unknown name returns false.
				InputField field = new[] { menu.nickname, menu.joinGameIP, menu.joinGamePort, menu.hostGamePort, menu.hostTimeLimit,
					menu.hostScoreLimit, menu.hostStartEndDelay, menu.hostAutoStartPlayers }
					.FirstOrDefault(f => f.name.Equals(words[1], StringComparison.OrdinalIgnoreCase));
				if (field == null) return false;
				field.text = text;
				// Only the nickname is also passed to SaveNickname; the other fields just hold the
				// text.
				if (field == menu.nickname) menu.SaveNickname(text);
				return true;
			case "click":
				// The menu takes precedence when both are found. An unknown button name gives
				// null, and the command returns false.
				Action click = menu != null ? Click(menu, words[1]) : hud != null ? Click(hud, words[1]) : null;
				if (click == null) return false;
				click();
				// A scene that the click loads is shown after its first frame.
				Engine.Step();
				// The first Step ends by building any scene the click left pending, and this
				// second one runs its Start.
				Engine.Step();
				return true;
			case "slide":
				// Only "music" and "sfx" name a slider, taken from the menu if it is loaded, else
				// from the HUD.
				Slider slider = words[1] == "music" ? (menu?.musicVolSlide ?? hud?.musicVolSlide) : words[1] == "sfx" ? (menu?.sfxVolSlide ?? hud?.sfxVolSlide) : null;
				if (slider == null) return false;
				slider.value = Number(words[2]);
				// The update method is called by name through Engine.Invoke, which also reaches
				// non-public methods. The cast to object lets ?? choose between a MainMenu and a
				// HUDManager.
				Engine.Invoke((object)menu ?? hud, words[1] == "music" ? "UpdateMusicVolume" : "UpdateSFXVolume");
				return true;
			case "hold":
				// Each later word is name=value. A word without = throws IndexOutOfRangeException
				// after the earlier pairs have already been held.
				foreach (string[] pair in words.Skip(1).Select(w => w.Split('='))) Input.Hold(pair[0], Number(pair[1]));
				return true;
			case "mouse":
				Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
				return true;
			case "key":
				if (words[1] != "Escape") return false;
				Input.Press(KeyCode.Escape);
				return true;
			case "wait":
				// Engine.Run turns seconds into 0.02-second frames, rounding, so "wait 1" runs 50
				// frames. It stops early once quit is set.
				Engine.Run(Number(words[1]));
				return true;
			case "remote":
				return RemoteCommand(words);
			case "show":
				Show();
				return true;
		}
		return false;
	}

	static Action Click(MainMenu menu, string button)
	{
		switch (button)
		{
			case "join": return () => menu.ShowSubMenu(0);
			case "host": return () => menu.ShowSubMenu(1);
			case "credits": return () => menu.ShowSubMenu(2);
			case "start": return menu.StartGame;
			case "connect": return menu.JoinGame;
			case "quit": return menu.Quit;
		}
		return null;
	}

	static Action Click(HUDManager hud, string button)
	{
		switch (button)
		{
			case "startend": return hud.HostStartEndRound;
			case "endround": return hud.EndRound;
			case "disconnect": return hud.Disconnect;
			case "quit": return hud.Quit;
		}
		return null;
	}

	static bool RemoteCommand(string[] words)
	{
		GameObject remote = Remote();
		// join is checked before the null test on the remote, since no remote player exists yet,
		// and it works only while NetworkServer.active is true.
		if (words[1] == "join" && NetworkServer.active)
		{
			NetworkManager.singleton.JoinRemoteClient();
			return true;
		}
		if (remote == null) return false;
		switch (words[1])
		{
			case "leave":
				NetworkManager.singleton.LeaveRemoteClient(remote);
				return true;
			case "at":
				// The numbers are x, z and a yaw in degrees. y is set to 0, and the velocity is
				// cleared so the rigidbody does not carry the player on.
				remote.transform.position = new Vector3(Number(words[2]), 0, Number(words[3]));
				remote.transform.rotation = Quaternion.Euler(0, Number(words[4]), 0);
				remote.GetComponent<Rigidbody>().velocity = Vector3.zero;
				return true;
			case "fire":
				// The commands the remote client's Shooting sends when its trigger is pulled.
				Shooting shooting = remote.GetComponent<Shooting>();
				Weapon weapon = shooting.currentWeapon;
				// A weapon with magSize at or below zero first calls CmdPickUpPistol with its
				// object. The shot below is sent only if weapon.CanShoot() is true.
				if (weapon.magSize <= 0) shooting.CmdPickUpPistol(weapon.gameObject);
				if (weapon.CanShoot())
				{
					Engine.Invoke(shooting, "CmdPlaySFX");
					// One CmdFireBullet per bullet of the shot, all from the barrel's position
					// with the remote's rotation: bulletsPerShot 3 sends three.
					for (int i = 0; i < weapon.bulletsPerShot; i++)
					{
						Engine.Invoke(shooting, "CmdFireBullet", shooting.netId, weapon.barrel.position, remote.transform.rotation, false, weapon.damagePerBullet);
					}
				}
				return true;
		}
		return false;
	}

	/// <summary>Prints the active UI, the mixer's levels, the players and the other live objects.</summary>
	public static void Show()
	{
		// Only active objects on the UI layer are walked. The path names the parents up to, but
		// not including, the root, so HP under Canvas/PlayerStatus prints as PlayerStatus/HP.
		foreach (GameObject go in Engine.Objects.Where(o => o.layer == Scenes.UILayer))
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null && t.parent != null; t = t.parent) path = t.name + "/" + path;
			// The first matching component decides the line, tested in the order Text, InputField,
			// Slider, Image, Button. An object with none of these prints nothing.
			string shows = go.GetComponent<Text>() != null ? "\"" + go.GetComponent<Text>().text + "\""
				: go.GetComponent<InputField>() != null ? "[" + go.GetComponent<InputField>().text + "]"
				: go.GetComponent<Slider>() != null ? "slider " + go.GetComponent<Slider>().value.ToString(CultureInfo.InvariantCulture)
				: go.GetComponent<Image>() != null ? "button at x " + go.transform.localPosition.x + ", sprite " + go.GetComponent<Image>().sprite?.name
				: go.GetComponent<Button>() != null ? (go.GetComponent<Button>().interactable ? "button" : "button (disabled)") : null;
			if (shows != null) Console.WriteLine("  " + path + ": " + shows);
		}
		// Levels print to one decimal in the invariant culture, so a level of -80 shows as -80.0
		// dB.
		Console.WriteLine("mixer: " + string.Join(", ", Scenes.mixer.levels.Select(l => l.Key + " " + l.Value.ToString("0.0", CultureInfo.InvariantCulture) + " dB")));
		// Next come the active root objects that are neither UI nor the NetworkManager. Players
		// get a detailed line, and the rest get their name and position.
		foreach (GameObject go in Engine.Objects.Where(o => o.transform.parent == null && o.layer != Scenes.UILayer && o.GetComponent<NetworkManager>() == null))
		{
			Movement player = go.GetComponent<Movement>();
			if (player != null)
			{
				Weapon weapon = go.GetComponent<Shooting>().currentWeapon;
				// Health is rounded up, so 19.2 prints as 20. Ammo shows ∞ for an infinite-ammo
				// weapon, else magSize, and a null weapon leaves name and ammo empty.
				Console.WriteLine("player " + player.playerName + (player.isLocalPlayer ? " (local)" : "") + " at " + go.transform.position
					+ ", health " + Mathf.Ceil(go.GetComponent<Health>().curHealth) + (player.GetRespawning() ? " (dead)" : "")
					+ ", " + weapon?.weaponName + ", ammo " + (weapon == null ? "" : weapon.infiniteAmmo ? "∞" : weapon.magSize.ToString()));
				continue;
			}
			ItemSpawner spawner = go.GetComponent<ItemSpawner>();
			// An item spawner also names the first child of its item slot, when there is one.
			string item = spawner != null && spawner.itemSlot.childCount > 0 ? " holding " + spawner.itemSlot.GetChild(0).name : "";
			Console.WriteLine(go.name + " at " + go.transform.position + item);
		}
	}
}
