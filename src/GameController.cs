/*
 * Runs a networked match: on the server it spawns item holders at tagged spawn points, reads match
 * settings from PlayerPrefs, and each frame advances the auto-start, round-time and post-round
 * countdowns, reloading the network scene when the last one runs out. Names, scores and deaths
 * live in three lists keyed by NetworkInstanceId, and the server rebuilds them on clients through
 * ClientRpc calls. When the connected-player count differs from the name list, Update rebuilds
 * that list and then resends the scoreboard on the next frame through the loadedScores flag.
 * GetPlayerScores joins the lists into a display table and drops score and death entries that have
 * no matching player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class GameController : NetworkBehaviour
{
	//Sample Prefab to instantiate
	public GameObject itemSpawner;
	
	//List of connected players to the server
	private List<KeyValuePair<NetworkInstanceId,string>> players = new List<KeyValuePair<NetworkInstanceId, string>>();

	//List of player scores
	private List<KeyValuePair<NetworkInstanceId,int>> playerScores = new List<KeyValuePair<NetworkInstanceId, int>>();
	/// <summary>
	/// Kept alongside playerScores with one entry per id, but its order is not sorted.
	/// </summary>
	private List<KeyValuePair<NetworkInstanceId,int>> playerDeaths = new List<KeyValuePair<NetworkInstanceId, int>>();

	//Holds all Match Parameters
	[SyncVar] public float roundDuration = 0;
	[SyncVar] public int roundPointLimit = 0;
	[SyncVar] public int autoStartPlayersNum = 0;
	[SyncVar] public float timeBeforeAutoStart = 0;
	[SyncVar] public float timeBetweenRounds = 0;

	//Holds round status
	[SyncVar] private bool roundStarted = false;
	[SyncVar] private bool roundEnded = false;
	/// <summary>
	/// These flags are derived once in Start from the match parameters and are only read on the
	/// server.
	/// </summary>
	private bool autoStartRound = false;
	private bool autoEndRound = false;
	private bool roundHasTimeLimit = false;
	private bool roundHasPointLimit = false;
	private bool autoStartPlayers = false;

	//Track when enough players are connected to start a match
	[SyncVar] public bool enoughPlayers = true;
	/// <summary>
	/// Raised only inside RpcIncrementScore and compared against roundPointLimit in Update.
	/// </summary>
	int currentHighestScore = 0;
	int currentMap = 0;
	int[] mapRotation = {1, 2}; //Indexes of maps to rotate through

	/// <summary>
	/// Starts true; RedoPlayerList's caller sets it false so the scoreboard is resent one frame
	/// after the player list is rebuilt.
	/// </summary>
	bool loadedScores = true;



	/// <summary>
	/// Ascending by score; callers Reverse after Sort, so scores 3, 5, 1 sort to 1, 3, 5 and end as
	/// 5, 3, 1.
	/// </summary>
	private static int CompareScore(KeyValuePair<NetworkInstanceId, int> a, KeyValuePair<NetworkInstanceId, int> b)
	{
		return a.Value.CompareTo(b.Value);
	}
	
	void Start()
	{
		// Clients do no setup here; the item holders reach them through NetworkServer.Spawn.
		if (!isServer)
		{
			return;
		}
		//Initialize Sample prefab
		GameObject[] itemSpawnPoints = GameObject.FindGameObjectsWithTag("ItemSpawn");
		foreach (GameObject itemSpawn in itemSpawnPoints)
		{
			GameObject spawnedItemHolder = Instantiate(itemSpawner);
			spawnedItemHolder.transform.position = itemSpawn.transform.position;
			NetworkServer.Spawn(spawnedItemHolder);
		}

		// Initialize game parameters
		if (PlayerPrefs.HasKey("timeLimit"))
			roundDuration = PlayerPrefs.GetInt("timeLimit") * 60;

		if (PlayerPrefs.HasKey("scoreLimit"))
			roundPointLimit = PlayerPrefs.GetInt("scoreLimit");

		if (PlayerPrefs.HasKey("startEndDelay"))
			timeBeforeAutoStart = PlayerPrefs.GetInt("startEndDelay");

		if (PlayerPrefs.HasKey("autoStartPlayers"))
			autoStartPlayersNum = PlayerPrefs.GetInt("autoStartPlayers");

		// A positive delay turns on both auto start and auto end and reuses the same seconds as
		// the post-round wait; timeLimit was read in minutes, so 5 becomes 300 seconds.
		if (timeBeforeAutoStart > 0)
		{
			autoStartRound = true;
			autoEndRound = true;
			timeBetweenRounds = timeBeforeAutoStart;
		}
		if (roundDuration > 0)
		{
			roundHasTimeLimit = true;
		}
		if (roundPointLimit > 0)
		{
			roundHasPointLimit = true;
		}
		if (autoStartPlayersNum > 0)
		{
			autoStartPlayers = true;
		}

		// Stores the build index of the scene that is loaded now.
		currentMap = (Application.loadedLevel);
	}

	void Update()
	{
		if (!isServer)
		{
			return;
		}

		//Check to make sure scores are synchronized
		if (!loadedScores)
		{
			SendScoreboards();
			loadedScores = true;
		}

		//Check to see if the length of the player list and the number of connected players match up.
		//if not, re-synchronize the list
		if (NetworkManager.singleton.numPlayers != players.Count)
		{
			// For example, a third player joining makes numPlayers 3 while players.Count is still
			// 2, which triggers a rebuild.
			RedoPlayerList();
			loadedScores = false;
		}

		//Match parameter checks

		//Pre-round checks
		if (autoStartRound && !roundStarted)
		{
			// The countdown only advances while enough players are connected; with
			// autoStartPlayersNum at 0 any count passes.
			if (NetworkManager.singleton.numPlayers >= autoStartPlayersNum)
			{
				timeBeforeAutoStart -= Time.deltaTime;
				if (timeBeforeAutoStart <= 0)
				{
					RpcStartRound();
				}
			}
			else
			{
				enoughPlayers = false;
			}
		}
		// Recomputed every frame, so this overrides the false written in the pre-round block.
		if (autoStartPlayers && NetworkManager.singleton.numPlayers < autoStartPlayersNum)
		{
			enoughPlayers = false;
		}
		else
		{
			enoughPlayers = true;
		}

		//In round checks
		if (roundHasTimeLimit && roundStarted == true)
		{
			// roundDuration is consumed as the remaining time, so the configured length is not
			// kept once the round starts.
			roundDuration -= Time.deltaTime;
			if (roundDuration <= 0)
			{
				RpcEndRound();
			}
		}
		if (roundHasPointLimit)
		{
			if (currentHighestScore >= roundPointLimit)
				RpcEndRound();
		}

		//Post-round checks
		if (roundEnded && autoEndRound)
		{
			// Once the wait reaches zero, the current network scene is reloaded, and clearing
			// autoEndRound stops the change from being requested again while the scene loads.
			timeBetweenRounds -= Time.deltaTime;
			if (timeBetweenRounds <= 0)
			{
				NetworkManager net = GameObject.Find("NetworkManager").GetComponent<NetworkManager>();
				net.ServerChangeScene(NetworkManager.networkSceneName);
				autoEndRound = false;
			}
		}
	}

	private void RedoPlayerList()
	{
		Debug.Log("Redoing player list");

		//Clear the list
		RpcClearPlayerList();

		// Find all gameobjects with all tag
		GameObject[] objects = GameObject.FindGameObjectsWithTag("Player");

		//Iterate through each object and add them to the player list
		foreach(GameObject obj in objects)
		{
			// Every Player-tagged object is expected to carry Movement, which supplies the network
			// id and the display name.
			Movement movement = obj.GetComponent<Movement>();
			RpcAddPlayer(movement.netId, movement.playerName);
		}
	}

	public void SendScoreboards()
	{
		// Copy scores into a new list
		List<KeyValuePair<NetworkInstanceId,int>> playerScoresCopy = new List<KeyValuePair<NetworkInstanceId, int>>();
		List<KeyValuePair<NetworkInstanceId,int>> playerDeathsCopy = new List<KeyValuePair<NetworkInstanceId, int>>();
		
		foreach (KeyValuePair<NetworkInstanceId,int> kvp in playerScores)
		{
			playerScoresCopy.Add(kvp);
		}
		foreach (KeyValuePair<NetworkInstanceId,int> kvp in playerDeaths)
		{
			playerDeathsCopy.Add(kvp);
		}

		//Synchronize scores on clients' side
		RpcClearScoreboard();
		foreach (KeyValuePair<NetworkInstanceId,int> scores in playerScoresCopy)
		{
			RpcAddScore(scores.Key, scores.Value);
		}
		// Sorting is requested after all scores are added, so clients receive the list highest
		// first.
		RpcRearrangeScores();
		foreach (KeyValuePair<NetworkInstanceId,int> deaths in playerDeathsCopy)
		{
			RpcAddDeath(deaths.Key, deaths.Value);
		}

		Debug.Log("Sending scoreboard");
	}

	[ClientRpc]
	public void RpcClearScoreboard()
	{
		Debug.Log("Receiving scoreboard");
		playerScores.Clear();
		playerDeaths.Clear();
	}

	[ClientRpc]
	void RpcAddScore(NetworkInstanceId id, int score)
	{
		playerScores.Add(new KeyValuePair<NetworkInstanceId, int>(id, score));
	}

	[ClientRpc]
	void RpcRearrangeScores()
	{
		playerScores.Sort(CompareScore);
		playerScores.Reverse();
	}

	[ClientRpc]
	void RpcAddDeath(NetworkInstanceId id, int deaths)
	{
		playerDeaths.Add(new KeyValuePair<NetworkInstanceId, int>(id, deaths));
	}

	[ClientRpc]
	public void RpcIncrementScore(NetworkInstanceId id)
	{
		//Find the player ID and increment

		for (int i = 0; i < playerScores.Count; i++)
		{

			KeyValuePair<NetworkInstanceId, int> score = playerScores[i];

			if (score.Key == id)
			{
				// The updated pair replaces the old one, because KeyValuePair values cannot be
				// changed in place; removing inside the loop is fine because the loop breaks right
				// after.
				int newscore = playerScores[i].Value + 1;

				if (newscore > currentHighestScore)
					currentHighestScore = newscore;

				playerScores.RemoveAt(i);
				playerScores.Add(new KeyValuePair<NetworkInstanceId, int>(id, newscore));

				//Re-sort
				playerScores.Sort(CompareScore);
				playerScores.Reverse();

				break;
			}
		}
	}

	[ClientRpc]
	public void RpcIncrementDeaths(NetworkInstanceId id)
	{
		//Find the player ID and increment
		
		for (int i = 0; i < playerDeaths.Count; i++)
		{
			KeyValuePair<NetworkInstanceId, int> death = playerDeaths[i];
			
			if (death.Key == id)
			{
				// The changed entry moves to the end of playerDeaths, and no re-sort follows.
				int newdeaths = playerDeaths[i].Value + 1;

				playerDeaths.RemoveAt(i);
				playerDeaths.Add(new KeyValuePair<NetworkInstanceId, int>(id, newdeaths));
				
				break;
			}
		}
	}

	[ClientRpc]
	void RpcClearPlayerList()
	{
		players.Clear();
	}

	[ClientRpc]
	public void RpcAddPlayer(NetworkInstanceId id, string name)
	{
		players.Add(new KeyValuePair<NetworkInstanceId, string>(id, name));

		//Make sure there isn't already a score record for this player (meaning the player list was just reset)
		foreach (KeyValuePair<NetworkInstanceId, int> score in playerScores.ToArray())
		{
			if (score.Key == id)
			{
				return;
			}
		}

		playerScores.Add(new KeyValuePair<NetworkInstanceId, int>(id, 0));
		playerDeaths.Add(new KeyValuePair<NetworkInstanceId, int>(id, 0));
	}

	[ClientRpc]
	public void RpcRemovePlayer(NetworkInstanceId id)
	{
		// Iterating a ToArray copy allows Remove inside the loop.
		foreach (KeyValuePair<NetworkInstanceId, string> player in players.ToArray())
		{
			if (player.Key == id)
			{
				players.Remove(player);
				return;
			}
		}
	}

	[ClientRpc]
	public void RpcChangeNickname(NetworkInstanceId id, string nickname)
	{
		foreach (KeyValuePair<NetworkInstanceId, string> player in players.ToArray())
		{
			if (player.Key == id)
			{
				// Renaming moves the player to the end of the players list.
				players.Remove(player);
				players.Add(new KeyValuePair<NetworkInstanceId, string>(id, nickname));
				return;
			}
		}
	}

	public string[,] GetPlayerScores()
	{
		if (players == null) return null;

		//Store scores
		string[,] playerNamePlusScore = new string[players.Count, 3];

		int currentindex = 0;
		foreach (KeyValuePair<NetworkInstanceId, int> score in playerScores.ToArray())
		{
			bool foundMatch = false;

			foreach (KeyValuePair<NetworkInstanceId, string> player in players.ToArray())
			{
				if (player.Key == score.Key)
				{
					playerNamePlusScore[currentindex, 1] = score.Value.ToString();
					playerNamePlusScore[currentindex, 0] = player.Value;
					currentindex++;

					foundMatch = true;
					break;
				}
			}

			//Also match deaths
			foreach (KeyValuePair<NetworkInstanceId, int> death in playerDeaths.ToArray())
			{
				if (death.Key == score.Key)
				{
					if (foundMatch)
					{
						playerNamePlusScore[currentindex - 1, 2] = death.Value.ToString();
					}
					else
					{
						// Deaths for an id that has no player are pruned here, and the matching
						// score is pruned below.
						playerDeaths.Remove(death);
					}
				}
			}

			if (!foundMatch)
			{
				Debug.Log("No player in match with id " + score.Key + ", clearing score");
				playerScores.Remove(score);
			}

		}

		return playerNamePlusScore;
	}

	[ClientRpc]
	public void RpcStartRound()
	{
		roundStarted = true;
	}
	[ClientRpc]
	public void RpcEndRound()
	{
		roundEnded = true;
	}
	public bool GetRoundStarted()
	{
		return roundStarted;
	}
	public bool GetRoundEnded()
	{
		return roundEnded;
	}

	/// <summary>
	/// Sets the SyncVar directly on the server, which propagates the value to clients without going
	/// through RpcEndRound.
	/// </summary>
	public void HostEndRound()
	{
		if (isServer)
			roundEnded = true;
	}
}
