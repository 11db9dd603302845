/*
 * Drives the main menu: it fills the join, host and audio controls from PlayerPrefs on start,
 * writes them back on quit or before a game starts, switches which of three sub-panels is open,
 * and hands a port and address to the NetworkManager to host or join. StartGame and JoinGame both
 * call SaveAllUserPrefs first and then read their values back from PlayerPrefs. The volume sliders
 * map through a logarithmic curve onto decibel parameters of the audio mixer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Audio;

public class MainMenu : MonoBehaviour {

// ===============================================================================
	public NetworkManager netManager;
	public InputField nickname;
	public GameObject joinSettings;
	public GameObject hostSettings;
	public GameObject creditsMenu;
	public GameObject joinButton;
	public GameObject hostButton;
	public GameObject creditsButton;
	public InputField joinGameIP;
	public InputField joinGamePort;
	public InputField hostGamePort;
	public Toggle[] maps;
	public InputField hostTimeLimit;
	public InputField hostScoreLimit;
	public InputField hostStartEndDelay;
	public InputField hostAutoStartPlayers;
	public Sprite buttonOpen;
	public Sprite buttonClosed;
	public Slider musicVolSlide;
	public Slider sfxVolSlide;
	public AudioMixer mixer;

	/// <summary>
	/// Slider positions last applied, kept so SaveAllUserPrefs can store them; 1 means full volume,
	/// 0 dB.
	/// </summary>
	private float sfxVolume = 1f;
	private float musicVolume = 1f;
// ===============================================================================

	// Use this for initialization
	void Start () {
		Cursor.lockState = CursorLockMode.None;
		// A saved string only replaces the field's text when it is non-empty, and a saved integer
		// only when it is above zero, so a stored 0 leaves the field's existing text in place.
		if (PlayerPrefs.HasKey ("nickname") && PlayerPrefs.GetString ("nickname") != string.Empty) {
			nickname.text = PlayerPrefs.GetString ("nickname");
		}
		if (PlayerPrefs.HasKey ("joinIP") && PlayerPrefs.GetString ("joinIP") != string.Empty) {
			joinGameIP.text = PlayerPrefs.GetString ("joinIP");
		}
		if (PlayerPrefs.HasKey ("joinPort") && PlayerPrefs.GetInt ("joinPort") > 0) {
			joinGamePort.text = PlayerPrefs.GetInt ("joinPort").ToString();
		}
		if (PlayerPrefs.HasKey ("hostPort") && PlayerPrefs.GetInt ("hostPort") > 0) {
			hostGamePort.text = PlayerPrefs.GetInt ("hostPort").ToString();
		}
		if (PlayerPrefs.HasKey ("timeLimit") && PlayerPrefs.GetInt ("timeLimit") > 0) {
			hostTimeLimit.text = PlayerPrefs.GetInt ("timeLimit").ToString();
		}
		if (PlayerPrefs.HasKey ("scoreLimit") && PlayerPrefs.GetInt ("scoreLimit") > 0) {
			hostScoreLimit.text = PlayerPrefs.GetInt ("scoreLimit").ToString();
		}
		if (PlayerPrefs.HasKey ("startEndDelay") && PlayerPrefs.GetInt ("startEndDelay") > 0) {
			hostStartEndDelay.text = PlayerPrefs.GetInt ("startEndDelay").ToString();
		}
		if (PlayerPrefs.HasKey ("autoStartPlayers") && PlayerPrefs.GetInt ("autoStartPlayers") > 0) {
			hostAutoStartPlayers.text = PlayerPrefs.GetInt ("autoStartPlayers").ToString();
		}

		// Volumes are restored whatever their stored value, including 0.
		if (PlayerPrefs.HasKey ("sfxVolume")) {
			sfxVolume = PlayerPrefs.GetFloat ("sfxVolume");
		}
		if (PlayerPrefs.HasKey ("musicVolume")) {
			musicVolume = PlayerPrefs.GetFloat ("musicVolume");
		}

		musicVolSlide.value = musicVolume;
		sfxVolSlide.value = sfxVolume;

		// Applied here so the mixer matches the restored values from the first frame.
		UpdateMusicVolume ();
		UpdateSFXVolume ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnApplicationQuit() {
		SaveAllUserPrefs ();
	}

	/// <summary>
	/// The argument picks the panel: 0 opens join settings, 1 opens host settings, any other value
	/// opens credits. All three are closed first and their buttons reset to x = 90 with the closed
	/// sprite, so exactly one panel is open afterward, with its button at x = 120 and the open
	/// sprite; each button keeps its y.
	/// </summary>
	public void ShowSubMenu(int menu) {
		joinSettings.SetActive (false);
		hostSettings.SetActive (false);
		creditsMenu.SetActive (false);
		joinButton.transform.localPosition = new Vector3(90, joinButton.transform.localPosition.y, 0);
		hostButton.transform.localPosition = new Vector3(90, hostButton.transform.localPosition.y, 0);
		creditsButton.transform.localPosition = new Vector3(90, creditsButton.transform.localPosition.y, 0);
		joinButton.GetComponent<Image> ().sprite = buttonClosed;
		hostButton.GetComponent<Image> ().sprite = buttonClosed;
		creditsButton.GetComponent<Image> ().sprite = buttonClosed;
		if (menu == 0) {
			joinSettings.SetActive (true);
			joinButton.transform.localPosition = new Vector3(120, joinButton.transform.localPosition.y, 0);
			joinButton.GetComponent<Image> ().sprite = buttonOpen;
		}
		else if (menu == 1) {
			hostSettings.SetActive (true);
			hostButton.transform.localPosition = new Vector3(120, hostButton.transform.localPosition.y, 0);
			hostButton.GetComponent<Image> ().sprite = buttonOpen;
		}
		else {
			creditsMenu.SetActive(true);
			creditsButton.transform.localPosition = new Vector3(120, creditsButton.transform.localPosition.y, 0);
			creditsButton.GetComponent<Image> ().sprite = buttonOpen;
		}
	}

	/// <summary>
	/// Stores the string as given, without trimming, and writes it out at once.
	/// </summary>
	public void SaveNickname(string nickname) {
		PlayerPrefs.SetString ("nickname", nickname);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Empty nickname, address or port fields leave the previously stored key as it was, while
	/// empty host limit fields delete their keys so the next Start leaves those fields' text
	/// unchanged. Text that int.Parse cannot read throws, and the keys after it and the final Save
	/// are then skipped.
	/// </summary>
	public void SaveAllUserPrefs() {
		if (nickname.text.Trim () != string.Empty) {
			PlayerPrefs.SetString ("nickname", nickname.text.Trim ());
		}
		if (joinGameIP.text != string.Empty) {
			PlayerPrefs.SetString ("joinIP", joinGameIP.text);
		}
		if (joinGamePort.text != string.Empty) {
			PlayerPrefs.SetInt ("joinPort", int.Parse(joinGamePort.text));
		}
		if (hostGamePort.text != string.Empty) {
			PlayerPrefs.SetInt ("hostPort", int.Parse(hostGamePort.text));
		}
		if (hostTimeLimit.text != string.Empty) {
			PlayerPrefs.SetInt ("timeLimit", int.Parse(hostTimeLimit.text));
		}
		else {
			PlayerPrefs.DeleteKey("timeLimit");
		}
		if (hostScoreLimit.text != string.Empty) {
			PlayerPrefs.SetInt ("scoreLimit", int.Parse(hostScoreLimit.text));
		}
		else {
			PlayerPrefs.DeleteKey("scoreLimit");
		}
		if (hostStartEndDelay.text != string.Empty) {
			PlayerPrefs.SetInt ("startEndDelay", int.Parse(hostStartEndDelay.text));
		}
		else {
			PlayerPrefs.DeleteKey("startEndDelay");
		}
		if (hostAutoStartPlayers.text != string.Empty) {
			PlayerPrefs.SetInt ("autoStartPlayers", int.Parse(hostAutoStartPlayers.text));
		}
		else {
			PlayerPrefs.DeleteKey("autoStartPlayers");
		}
		PlayerPrefs.SetFloat ("sfxVolume", sfxVolume);
		PlayerPrefs.SetFloat ("musicVolume", musicVolume);

		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Prefs are saved first because the port is read back from PlayerPrefs rather than from the
	/// field. With no saved port, the network manager keeps its own.
	/// </summary>
	public void StartGame() {
		SaveAllUserPrefs ();
		int port = PlayerPrefs.GetInt ("hostPort");
		if (port != 0) {
			netManager.networkPort = port;
		}
		netManager.StartHost ();
	}

	public void JoinGame() {
		SaveAllUserPrefs ();
		// Unlike StartGame, a missing or zero port falls back to 7777 and a missing address to
		// localhost instead of keeping the manager's values; GetString returns an empty string for
		// an absent key.
		int port = PlayerPrefs.GetInt ("joinPort");
		string address = PlayerPrefs.GetString ("joinIP");
		if (port != 0) {
			netManager.networkPort = port;
		}
		else {
			netManager.networkPort = 7777;
		}
		if (address != string.Empty) {
			netManager.networkAddress = address;
		}
		else {
			netManager.networkAddress = "localhost";
		}
		netManager.StartClient ();
	}

	public void UpdateMusicVolume() {
		// Maps the slider to decibels as -80 × clamp01(-log base 80 of the value): 1 gives 0 dB,
		// 0.5 gives about -12.7 dB, and 1/80 or less, including 0 whose log is negative infinity,
		// gives -80 dB.
		float normalizedVol = Mathf.Clamp01 (-Mathf.Log (musicVolSlide.value, 80.0f));
		musicVolume = musicVolSlide.value;
		float volume = -(80.0f * normalizedVol);
		mixer.SetFloat ("volMusic", volume);
	}

	public void UpdateSFXVolume() {
		float normalizedVol = Mathf.Clamp01 (-Mathf.Log (sfxVolSlide.value, 80.0f));

		sfxVolume = sfxVolSlide.value;

		float volume = -(80.0f * normalizedVol);
		// The single SFX slider drives both effect groups with the same attenuation.
		mixer.SetFloat ("volEverything", volume);
		mixer.SetFloat ("volExplosions", volume);
	}

	public void Quit() {
		Application.Quit ();
	}
}
