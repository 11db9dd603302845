/*
 * Tests of the main menu: how it restores saved settings, switches panels, saves and deletes
 * prefs, connects, and feeds the volume sliders to the mixer. Each test starts a fresh host
 * through Play.Start. The Menu property looks the menu up on each call, so it follows a restart of
 * the host.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static MainMenu Menu { get { return Host.Find<MainMenu>(); } }

	[Fact]
	public void RestoresSavedSettingsSkippingEmptyOrNonPositiveOnes()
	{
		// The first start only creates the prefs file. The prefs are written and saved, and the
		// host is then started again on the same file so the menu reads them on startup.
		Play.Start();
		PlayerPrefs.SetString("nickname", "Ann");
		PlayerPrefs.SetString("joinIP", "");
		PlayerPrefs.SetInt("joinPort", 0);
		PlayerPrefs.SetInt("hostPort", 7100);
		PlayerPrefs.SetInt("timeLimit", 5);
		PlayerPrefs.SetInt("scoreLimit", -1);
		PlayerPrefs.SetFloat("musicVolume", 0.5f);
		PlayerPrefs.Save();
		Host.Start(Play.prefsFile);

		Assert.Equal("Ann", Menu.nickname.text);
		Assert.Equal("", Menu.joinGameIP.text);
		// A saved join port of 0 is skipped, and the field falls back to 7777. The empty IP and
		// the negative score limit leave their fields blank.
		Assert.Equal("7777", Menu.joinGamePort.text);
		Assert.Equal("7100", Menu.hostGamePort.text);
		Assert.Equal("5", Menu.hostTimeLimit.text);
		Assert.Equal("", Menu.hostScoreLimit.text);
		Assert.Equal(0.5f, Menu.musicVolSlide.value);
		// The sfx volume was never saved, so its slider stays at 1.
		Assert.Equal(1f, Menu.sfxVolSlide.value);
	}

	[Fact]
	public void OpensOnePanelAtATime()
	{
		Play.Start("click join", "click credits");

		Assert.False(Menu.joinSettings.activeSelf);
		Assert.False(Menu.hostSettings.activeSelf);
		Assert.True(Menu.creditsMenu.activeSelf);
		// The open panel's button is moved to x 120 with the open sprite, and a closed one stays
		// at x 90.
		Assert.Equal(120, Menu.creditsButton.transform.localPosition.x);
		Assert.Equal("ButtonOpen", Menu.creditsButton.GetComponent<Image>().sprite.name);
		Assert.Equal(90, Menu.joinButton.transform.localPosition.x);
		Assert.Equal("ButtonClosed", Menu.joinButton.GetComponent<Image>().sprite.name);
	}

	[Fact]
	public void SavesNicknameOnEndOfEditAndAllOnQuit()
	{
		Play.Start("type nickname  Ann ");
		// At end of edit, the nickname is saved with its spaces kept.
		Assert.Equal(" Ann ", PlayerPrefs.GetString("nickname"));

		Play.Run("type hostPort 7100", "slide sfx 0.25", "click quit");

		// The file is reopened from disk to show that quitting wrote the prefs, with the nickname
		// now trimmed.
		PlayerPrefs.Open(Play.prefsFile);
		Assert.True(Engine.quit);
		Assert.Equal("Ann", PlayerPrefs.GetString("nickname"));
		Assert.Equal(7100, PlayerPrefs.GetInt("hostPort"));
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("sfxVolume"));
	}

	[Fact]
	public void BlankIPKeepsTheSavedOneAndBlankHostLimitsDeleteTheirKeys()
	{
		Play.Start("type joinIP game.lan", "type timeLimit 5", "click connect");
		Assert.Equal(5, PlayerPrefs.GetInt("timeLimit"));

		// Blank input keeps the previously saved join IP, but a blank time limit deletes its key
		// once hosting starts.
		Play.Run("type joinIP ", "type timeLimit ", "click start");

		Assert.Equal("game.lan", PlayerPrefs.GetString("joinIP"));
		Assert.False(PlayerPrefs.HasKey("timeLimit"));
	}

	[Fact]
	public void JoinsTheSavedAddressOrLocalhost7777()
	{
		// With no saved IP and a blank port, the game joins localhost on port 7777.
		Play.Start("type joinPort ", "click connect");
		Assert.Equal("localhost", NetworkManager.singleton.networkAddress);
		Assert.Equal(7777, NetworkManager.singleton.networkPort);

		Play.Run("type joinIP game.lan", "type joinPort 7200", "click connect");
		Assert.Equal("game.lan", NetworkManager.singleton.networkAddress);
		Assert.Equal(7200, NetworkManager.singleton.networkPort);
	}

	[Fact]
	public void MenuSlidersSetTheMixerLevels()
	{
		Play.Start("slide music 0.1", "slide sfx 0.0125");

		Assert.Equal(-42.0, Scenes.mixer.levels["volMusic"], 1);
		// A very low sfx value is expected to drive both volEverything and volExplosions to -80.
		Assert.Equal(-80.0, Scenes.mixer.levels["volEverything"], 1);
		Assert.Equal(-80.0, Scenes.mixer.levels["volExplosions"], 1);
	}
}
