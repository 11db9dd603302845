/*
 * Drives the in-game HUD every frame from the scene's GameController. Update toggles the escape
 * menu and scoreboard, sets cursor lock and texture, shows the round timer and the start/end
 * banner text, and fills scoreboard rows from the score table. Until a GameController is found,
 * Update only retries the lookup. Volumes are restored from PlayerPrefs in Start, pushed into the
 * audio mixer, and written back on disconnect, quit and application quit, while HostStartEndRound,
 * Disconnect and Quit act on GameController and the NetworkManager.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class HUDManager : MonoBehaviour {

	private GameController gameController;

	public GameObject scoreboard;
	public GameObject[] players;

	public GameObject roundStartEnd;

	public GameObject escMenu;

	public Text serverIP;
	public Text timeLimit;

	private bool loadedScores;

	public UnityEngine.Audio.AudioMixer mixer;

	public Slider musicVolSlide;
	public Slider sfxVolSlide;

	private float musicVolume = 1f;
	private float sfxVolume = 1f;

	public Texture2D cursorTexture;

	// Use this for initialization
	void Start () {
		if(PlayerPrefs.HasKey("sfxVolume")) {
			sfxVolume = PlayerPrefs.GetFloat("sfxVolume");
		}

		if(PlayerPrefs.HasKey("musicVolume")) {
			musicVolume = PlayerPrefs.GetFloat("musicVolume");
		}

		// The Update*Volume methods read the sliders rather than the fields, so the sliders must
		// be set first.
		musicVolSlide.value = musicVolume;
		sfxVolSlide.value = sfxVolume;

		UpdateMusicVolume();
		UpdateSFXVolume();

		serverIP.text = "Server: " + NetworkManager.singleton.networkAddress + ":" + NetworkManager.singleton.networkPort;

		// This can be null when no object carries the tag yet, and Update retries the lookup until
		// it succeeds.
		gameController = GameObject.FindGameObjectWithTag("GameController")?.GetComponent<GameController>();
	}
	
	// Update is called once per frame
	void Update () {
		// Returning here keeps every later line from dereferencing a null controller.
		if(gameController == null) {
			gameController = GameObject.FindGameObjectWithTag("GameController")?.GetComponent<GameController>();
			return;
		}

		if(Input.GetKeyDown(KeyCode.Escape)) {
			escMenu.SetActive(!escMenu.activeSelf);
		}

		// The cursor is freed and reset while a menu is visible. Otherwise it is confined and uses
		// the custom texture with hotspot (32, 32).
		if(escMenu.activeSelf || scoreboard.activeSelf) {
			Cursor.lockState = CursorLockMode.None;
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}
		else {
			Cursor.lockState = CursorLockMode.Confined;
			Cursor.SetCursor(cursorTexture, new Vector2(32, 32), CursorMode.Auto);
		}

		// During a live round the banner and scoreboard are hidden every frame, so the scoreboard
		// stays visible only while the Scoreboard button is held.
		if(gameController.GetRoundStarted() && !gameController.GetRoundEnded()) {
			roundStartEnd.SetActive(false);
			scoreboard.SetActive(false);

			if(gameController.roundDuration > 0) {
				float roundTime = gameController.roundDuration;
				string prepend = ":";
				// For example, 125.7 seconds gives minutes 2 and seconds 5, which is under 10, so
				// the text reads "Time left: 2:05".
				int minutes = (int)Mathf.Floor(roundTime / 60.0f);
				int seconds = (int)Mathf.Floor(roundTime - 60 * minutes);
				if (seconds < 10) {
					prepend =":0";
				}
				timeLimit.text = "Time left: " + minutes + prepend + seconds;
			}

			if(Input.GetButton("Scoreboard")) {
				scoreboard.SetActive(true);
			}
		}

		// Once the round has ended, both panels are forced on, overriding the hiding above.
		if (gameController.GetRoundEnded()) {
			scoreboard.SetActive(true);
			roundStartEnd.SetActive(true);
		}

		if (roundStartEnd.activeSelf) {
			
			string s = string.Empty;

			if (gameController.GetRoundEnded()) {
				if(gameController.timeBetweenRounds > 0) {
					// The countdown is rounded up, so 4.2 seconds left shows as 5.
					s = "Next round will start in " + Mathf.Ceil(gameController.timeBetweenRounds) + " seconds";
				}
				else {
					s = "Waiting for host to start next round";
				}
			}
			else {
				if(!gameController.enoughPlayers) {
					s = "Waiting for more players";
				}
				else if (gameController.timeBeforeAutoStart > 0) {
					s = "The round will start in " + Mathf.Ceil(gameController.timeBeforeAutoStart) + " seconds";
				}
				else {
					s = "Waiting for host to start";
				}
			}

			// The banner's second child holds the message text.
			roundStartEnd.transform.GetChild(1).GetComponent<Text>().text = s;
		}

		// Each row's three columns go into text children 0–2 of the row's fifth child. players
		// needs at least as many entries as there are rows.
		string[,] list = gameController.GetPlayerScores();
		if(list != null) {
			for(int i = 0; i < list.GetLength(0); i++) {
				
				players[i].SetActive(true);

				Transform playerStats = players[i].transform.GetChild(4);

				playerStats.GetChild(0).GetComponent<Text>().text = list[i, 0];
				playerStats.GetChild(1).GetComponent<Text>().text = list[i, 1];
				playerStats.GetChild(2).GetComponent<Text>().text = list[i, 2];

				// The ratio is column 1 divided by column 2. When column 2 is "0" it is column 1
				// itself, and when column 1 is "0" it stays 0. For example, "6" and "4" give 1.5.
				float kdr = 0;
				if(list[i, 2] == "0") {
					kdr = float.Parse(list[i,1]);
				}
				else if (list[i, 1] != "0") {
					kdr = float.Parse(list[i, 1]) / float.Parse(list[i, 2]);
				}

				playerStats.GetChild(3).GetComponent<Text>().text = string.Empty + kdr;
			}

			// Rows left over beyond the table length are hidden.
			for(int j = list.GetLength(0); j < players.Length; j++) {
				players[j].SetActive(false);
			}
		}

		// Only the server sees the banner's third child and can use the escape menu's second
		// button.
		if(gameController.isServer == false && roundStartEnd.transform.childCount > 1) {
			roundStartEnd.transform.GetChild(2).gameObject.SetActive(false);
			escMenu.transform.GetChild(1).GetComponent<Button>().interactable = false;
		}
		else {
			roundStartEnd.transform.GetChild(2).gameObject.SetActive(true);
			escMenu.transform.GetChild(1).GetComponent<Button>().interactable = true;
		}
	}

	/// <summary>
	/// The action follows the round state: before the start it starts the round, during the round
	/// it ends it, and after the end the server reloads the online scene.
	/// </summary>
	public void HostStartEndRound() {
		if(gameController.GetRoundStarted() == false) {
			gameController.RpcStartRound();
		}
		else if(gameController.GetRoundStarted() && !gameController.GetRoundEnded()) {
			gameController.RpcEndRound();
		}
		else if(gameController.GetRoundEnded()) {
			NetworkManager.singleton.ServerChangeScene(NetworkManager.singleton.onlineScene);
		}
	}

	public void EndRound() {
		gameController.HostEndRound();
	}

	public void Disconnect() {
		SaveUserPrefs();

		NetworkManager NM = GameObject.Find("NetworkManager").GetComponent<NetworkManager>();

		// On the server the network server is shut down before the client stops. In both branches
		// the NetworkManager object is destroyed.
		if(gameController.isServer) {
			NetworkServer.Shutdown();
			NM.StopClient();
			Destroy(NM.gameObject);
		}
		else {
			NM.StopClient();
			Destroy(NM.gameObject);
		}
	}

	public void Quit()
	{
		SaveUserPrefs();

		if(gameController.isServer) {
			NetworkServer.Shutdown();
		}
		Application.Quit ();
	}

	void OnApplicationQuit() {
		SaveUserPrefs();
	}


	///Updates the music slider volume.
	public void UpdateMusicVolume() {
		// The slider value v maps to -80·clamp01(-log80 v) dB. So v=1 gives 0 dB, v=0.5 gives
		// about -12.7 dB, and v=1/80 or 0 gives -80 dB, because log of 0 is negative infinity and
		// the clamp turns it into 1.
		float normalizedVol = Mathf.Clamp01(-Mathf.Log(musicVolSlide.value, 80));
		musicVolume = musicVolSlide.value;

		float volume = -80 * normalizedVol;
		mixer.SetFloat("volMusic", volume);
	}

	///Updates the sfx/everything slider volume.
	public void UpdateSFXVolume() {
		// This uses the same mapping as the music slider, and one value drives both mixer
		// parameters.
		float normalizedVol = Mathf.Clamp01(-Mathf.Log(sfxVolSlide.value, 80));
		sfxVolume = sfxVolSlide.value;

		float volume = -80 * normalizedVol;
		mixer.SetFloat("volEverything", volume);
		mixer.SetFloat("volExplosions", volume);
	}

	///Attempts to save the user's prefs.
	private void SaveUserPrefs() {
		// It stores the values last taken from the sliders by the Update*Volume methods.
		PlayerPrefs.SetFloat("sfxVolume", sfxVolume);
		PlayerPrefs.SetFloat("musicVolume", musicVolume);
		PlayerPrefs.Save();
	}
}
