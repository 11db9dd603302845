using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// The tests share one static engine, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the example's start with its own commands, as a user would pipe them in.</summary>
static class Play
{
	public static string prefsFile;

	public static void Start(params string[] commands)
	{
		prefsFile = Path.GetTempFileName();
		Random.InitState(7);
		Host.Start(prefsFile);
		Run(commands);
	}

	public static void Run(params string[] commands)
	{
		foreach (string command in commands) Host.Command(command);
		Xunit.Assert.Empty(Engine.errors);
	}

	public static string Shown(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

	public static GameObject Local
	{
		get { return GameObject.FindGameObjectsWithTag("Player").First(p => p.GetComponent<NetworkIdentity>().isLocalPlayer); }
	}

	public static GameController Controller { get { return Host.Find<GameController>(); } }

	public static Health Remote { get { return Host.Remote().GetComponent<Health>(); } }

	/// <summary>A running round: hosted with a 1 s delay, a remote player joined, the round started.</summary>
	public static void Match(params string[] menuCommands)
	{
		Start(menuCommands);
		Run("type startEndDelay 1", "click start", "remote join", "wait 1.2");
	}

	/// <summary>Puts the remote player DX, DZ from the local one and points the mouse at it.</summary>
	public static void RemoteAhead(float dx, float dz = 0)
	{
		Vector3 at = Local.transform.position + new Vector3(dx, 0, dz);
		Vector3 camera = GameObject.Find("Main Camera").transform.position;
		Run("remote at " + at.x + " " + at.z + " 0",
			"mouse " + (400 + (at.x - camera.x) / Camera.UnitsPerPixel) + " " + (300 + (at.z - camera.z) / Camera.UnitsPerPixel), "wait 0.04");
	}

	/// <summary>The local player takes the weapon that a spawner hands out.</summary>
	public static Weapon Arm(string weaponName)
	{
		GameObject prefab = Host.Find<ItemSpawner>().spawnableItems.First(w => w.name == weaponName);
		Local.GetComponent<Shooting>().CmdPickUpWeapon(prefab, Local.GetComponent<Shooting>().GetCurWpn());
		Run("wait 0.04");
		return Local.GetComponent<Shooting>().currentWeapon;
	}

	public static GameObject Prefab(Weapon weapon) { return weapon.bullet.GetComponent<Bullet>().bulletHitGeneric; }

	public static int Count(string name) { return Engine.Objects.Count(o => o.name == name); }

	public static string[] Row(int row)
	{
		Transform stats = GameObject.Find("Row " + row).transform.GetChild(4);
		return Enumerable.Range(0, 4).Select(i => stats.GetChild(i).GetComponent<Text>().text).ToArray();
	}
}
