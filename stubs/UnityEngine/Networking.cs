// Stand-in for Unity's UNet networking (not the engine): one process plays the server and its
// clients. Commands and ClientRpcs are plain calls on the one copy of each object; SyncVar hooks
// are called when their field changes; a second client is a player the host adds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Networking
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute { public string hook; }
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute { }

	public struct NetworkInstanceId
	{
		public uint Value { get; }
		public NetworkInstanceId(uint value) { Value = value; }
		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.Value == b.Value; }
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.Value != b.Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId other && other.Value == Value; }
		public override int GetHashCode() { return (int)Value; }
		public override string ToString() { return Value.ToString(); }
	}

	public class NetworkIdentity : Component
	{
		public NetworkInstanceId netId { get; internal set; }
		public bool isLocalPlayer { get; internal set; }
	}

	public class NetworkBehaviour : MonoBehaviour
	{
		static readonly Dictionary<Type, (FieldInfo field, string hook)[]> hooks = new Dictionary<Type, (FieldInfo, string)[]>();
		readonly Dictionary<FieldInfo, object> seen = new Dictionary<FieldInfo, object>();

		public bool isServer { get { return NetworkServer.active; } }
		public bool isLocalPlayer { get { return GetComponent<NetworkIdentity>()?.isLocalPlayer ?? false; } }
		public NetworkInstanceId netId { get { return GetComponent<NetworkIdentity>()?.netId ?? default(NetworkInstanceId); } }

		/// <summary>Calls the hook of each SyncVar whose value differs from the one last seen.</summary>
		internal void CheckSyncVars()
		{
			if (!hooks.TryGetValue(GetType(), out var fields))
			{
				hooks[GetType()] = fields = GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					.Select(f => (f, f.GetCustomAttribute<SyncVarAttribute>()?.hook)).Where(f => f.hook != null).ToArray();
			}
			foreach (var (field, hook) in fields)
			{
				object value = field.GetValue(this);
				bool known = seen.TryGetValue(field, out object last);
				seen[field] = value;
				if (known && !Equals(last, value)) Engine.Invoke(this, hook, value);
			}
		}
	}

	public static class NetworkServer
	{
		internal static readonly List<(bool local, GameObject player)> clients = new List<(bool, GameObject)>();
		static readonly Dictionary<NetworkInstanceId, GameObject> spawned = new Dictionary<NetworkInstanceId, GameObject>();
		static uint lastId;
		public static bool active { get; internal set; }

		/// <summary>Gives the object the next NetworkInstanceId and makes it findable.</summary>
		public static void Spawn(GameObject go)
		{
			NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
			identity.netId = new NetworkInstanceId(++lastId);
			spawned[identity.netId] = go;
		}

		public static void Destroy(GameObject go) { Object.Destroy(go); }

		public static void Shutdown()
		{
			active = false;
			clients.Clear();
		}

		internal static GameObject Find(NetworkInstanceId id)
		{
			return spawned.TryGetValue(id, out GameObject go) && go != null ? go : null;
		}

		internal static void Reset()
		{
			Shutdown();
			spawned.Clear();
		}

		/// <summary>After a scene loads: ids for its networked objects, and a player for each client.</summary>
		internal static void SceneLoaded()
		{
			foreach (NetworkIdentity identity in Engine.objects.Select(o => o.GetComponent<NetworkIdentity>()).Where(i => i != null && i.netId.Value == 0).ToList())
			{
				Spawn(identity.gameObject);
			}
			for (int i = 0; i < clients.Count; i++)
			{
				clients[i] = (clients[i].local, NetworkManager.singleton.MakePlayer(clients[i].local));
			}
		}
	}

	public static class ClientScene
	{
		public static GameObject FindLocalObject(NetworkInstanceId id) { return NetworkServer.Find(id); }
	}

	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		public static string networkSceneName = "";
		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public string onlineScene;
		public string offlineScene;
		public GameObject playerPrefab;

		internal override void Awake()
		{
			if (singleton == null) singleton = this;
		}

		public int numPlayers { get { return NetworkServer.clients.Count(c => c.player != null); } }

		/// <summary>The server and a local client start; the online scene loads and the local
		/// player is made there.</summary>
		public void StartHost()
		{
			NetworkServer.active = true;
			NetworkServer.clients.Add((true, null));
			ServerChangeScene(onlineScene);
		}

		/// <summary>No server runs in another process here: reports what it tries and stays.</summary>
		public void StartClient()
		{
			Console.WriteLine("Client connecting to " + networkAddress + ":" + networkPort + ": no server answers there");
		}

		public void StopClient()
		{
			NetworkServer.clients.RemoveAll(c => c.local);
			if (!NetworkServer.active)
			{
				networkSceneName = "";
				Engine.LoadScene(offlineScene);
			}
		}

		public void ServerChangeScene(string newSceneName)
		{
			networkSceneName = newSceneName;
			Engine.LoadScene(newSceneName);
		}

		internal GameObject MakePlayer(bool local)
		{
			GameObject[] starts = GameObject.FindGameObjectsWithTag("Respawn");
			Transform start = starts[Random.Range(0, starts.Length)].transform;
			GameObject player = Instantiate(playerPrefab, start.position, start.rotation);
			player.GetComponent<NetworkIdentity>().isLocalPlayer = local;
			NetworkServer.Spawn(player);
			return player;
		}

		/// <summary>Host side: a second client joins the match and gets its player.</summary>
		public GameObject JoinRemoteClient()
		{
			GameObject player = MakePlayer(false);
			NetworkServer.clients.Add((false, player));
			return player;
		}

		/// <summary>Host side: a client leaves and its player is destroyed.</summary>
		public void LeaveRemoteClient(GameObject player)
		{
			NetworkServer.clients.RemoveAll(c => c.player == player);
			NetworkServer.Destroy(player);
		}
	}
}
