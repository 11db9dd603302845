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
	}

	public static string Shown(string name) { return GameObject.Find(name).GetComponent<Text>().text; }

	public static GameObject Local
	{
		get { return GameObject.FindGameObjectsWithTag("Player").First(p => p.GetComponent<NetworkIdentity>().isLocalPlayer); }
	}

	public static GameController Controller { get { return Host.Find<GameController>(); } }
}
