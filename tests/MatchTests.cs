/*
 * Tests that drive a hosted match through Play's text commands (type, click, key, wait, slide,
 * hold, mouse and remote join or leave) and then check scene objects, HUD texts, saved prefs and
 * mixer levels. Each test starts over through Play.Start, which seeds Random with 7 and gives the
 * run a new temporary prefs file. Every Play.Run fails the test if the engine logged an error.
 * Play.Controller and Play.Local are looked up again on each use, so after a level reload they
 * refer to the new objects.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class MatchTests
{
	[Fact]
	public void HostOpensTheMatchWithAPistolInHandAndTheServerLine()
	{
		Play.Start("type hostPort 7100", "click start");

		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal("Pistol", Play.Local.GetComponent<Shooting>().currentWeapon.weaponName);
		// The local player must spawn at the x of some object tagged Respawn.
		Assert.Contains(GameObject.FindGameObjectsWithTag("Respawn"), r => r.transform.position.x == Play.Local.transform.position.x);
		Assert.Equal("Server: localhost:7100", Play.Shown("ServerIP"));
	}

	[Fact]
	public void HudSlidersSetTheMixerAndAreSavedOnDisconnect()
	{
		Play.Start("click start", "key Escape", "wait 0.1", "slide music 0.1", "click disconnect");

		// The music slider at 0.1 is expected to put the volMusic mixer level at about -42,
		// checked to one decimal place; the slider value itself is saved under musicVolume when
		// the player disconnects.
		Assert.Equal(-42.0, Scenes.mixer.levels["volMusic"], 1);
		Assert.Equal(0.1f, PlayerPrefs.GetFloat("musicVolume"));
		Assert.NotNull(Host.Find<MainMenu>());
	}

	[Fact]
	public void RoundStartsAfterTheDelayCountsDownEndsAndReloads()
	{
		Play.Start("type startEndDelay 1", "type timeLimit 1", "click start");
		Assert.All(GameObject.FindGameObjectsWithTag("ItemSpawn"), point => Assert.Contains(Engine.Objects,
			o => o.GetComponent<ItemSpawner>() != null && Vector3.Distance(o.transform.position, point.transform.position) == 0));
		// The status line reads "1 seconds" exactly, so the plural is not adjusted.
		Assert.Equal("The round will start in 1 seconds", Play.Shown("Status"));

		Play.Run("wait 1.5");
		Assert.True(Play.Controller.GetRoundStarted());
		// The round started after the 1 s delay and has run for about 0.5 s. A time limit of 1
		// therefore shows as 0:59, with seconds truncated.
		Assert.Equal("Time left: 0:59", Play.Shown("TimeLimit"));

		// The remaining duration is shortened so that the round runs out within the next 0.2 s
		// wait.
		Play.Controller.roundDuration = 0.1f;
		Play.Run("wait 0.2");
		GameController ended = Play.Controller;
		Assert.True(ended.GetRoundEnded());
		Assert.Equal("Next round will start in 1 seconds", Play.Shown("Status"));
		Assert.True(GameObject.Find("Scoreboard").activeSelf);

		Play.Run("wait 1");
		// A different controller instance shows that the level was reloaded after the end delay,
		// and the new round has not yet started.
		Assert.NotSame(ended, Play.Controller);
		Assert.False(Play.Controller.GetRoundStarted());
		// After the reload, only the local player carries the Player tag.
		Assert.Single(GameObject.FindGameObjectsWithTag("Player"));
	}

	[Fact]
	public void WithoutADelayTheHostsButtonStartsEndsAndReloads()
	{
		Play.Start("click start");
		// Without a start delay, the round waits for the host's button.
		Assert.Equal("Waiting for host to start", Play.Shown("Status"));

		Play.Run("click startend");
		Assert.True(Play.Controller.GetRoundStarted());
		Play.Run("click startend");
		Assert.True(Play.Controller.GetRoundEnded());
		Assert.Equal("Waiting for host to start next round", Play.Shown("Status"));

		Play.Run("click startend", "click startend", "click endround");
		// The last sequence must leave a round that has both started and ended, so endround ends a
		// round that is running.
		Assert.True(Play.Controller.GetRoundStarted() && Play.Controller.GetRoundEnded());
	}

	[Fact]
	public void RoundWaitsForEnoughPlayersAndEndsAtTheScoreLimit()
	{
		Play.Start("type autoStartPlayers 2", "type scoreLimit 1", "type startEndDelay 1", "click start", "wait 1.5");
		Assert.Equal("Waiting for more players", Play.Shown("Status"));
		Assert.False(Play.Controller.GetRoundStarted());

		// With autoStartPlayers 2, the countdown starts only after a second player joins.
		Play.Run("remote join", "wait 0.5");
		Assert.Equal("The round will start in 1 seconds", Play.Shown("Status"));
		Play.Run("wait 0.6");
		Assert.True(Play.Controller.GetRoundStarted());

		// The remote player takes 100 damage that is credited to the local player's netId. With a
		// score limit of 1, that one kill ends the round.
		Play.Remote.TakeDamage(100, Play.Local.GetComponent<NetworkIdentity>().netId);
		Play.Run("wait 0.1");
		Assert.True(Play.Controller.GetRoundEnded());
	}

	[Fact]
	public void TimeLeftIsShownAsMinutesAndTwoDigitSeconds()
	{
		Play.Start("click start", "click startend");
		Play.Controller.roundDuration = 125.7f;
		Play.Run("wait 0.02");

		// 125.7 s minus the 0.02 s wait is 125.68 s. That gives 2 whole minutes and 5 seconds, and
		// the seconds are padded to "05".
		Assert.Equal("Time left: 2:05", Play.Shown("TimeLimit"));
	}

	[Fact]
	public void ScoreboardFollowsPlayersSortsByKillsAndShowsTheRatio()
	{
		Play.Match("type nickname Ann");
		Play.Run("hold Scoreboard=1", "wait 0.1");
		// Row columns are name, kills, deaths and kill/death ratio. With equal kills, Anonymous,
		// the default nickname, is listed above Ann.
		Assert.Equal(new[] { "Anonymous", "Ann" }, new[] { Play.Row(1)[0], Play.Row(2)[0] });

		NetworkInstanceId ann = Play.Local.GetComponent<NetworkIdentity>().netId;
		Play.Remote.TakeDamage(100, ann);
		Play.Run("wait 0.1");
		// The kill moves Ann to row 1 with a ratio of 1, and the victim shows 0 kills, 1 death and
		// a ratio of 0.
		Assert.Equal(new[] { "Ann", "1", "0", "1" }, Play.Row(1));
		Assert.Equal(new[] { "Anonymous", "0", "1", "0" }, Play.Row(2));

		Play.Controller.RpcIncrementDeaths(ann);
		Play.Controller.RpcIncrementDeaths(ann);
		Play.Run("remote leave", "wait 0.1");
		// Two more deaths give Ann 1 kill and 2 deaths, a ratio of 0.5. The row of the player who
		// left is removed.
		Assert.Equal(new[] { "Ann", "1", "2", "0.5" }, Play.Row(1));
		Assert.Null(GameObject.Find("Row 2"));

		Play.Run("hold Scoreboard=0", "wait 0.1");
		Assert.Null(GameObject.Find("Scoreboard"));
	}

	[Fact]
	public void EscapeOpensThePauseMenuThatStopsShootingAndQuitEnds()
	{
		Play.Match();
		Play.Run("key Escape", "wait 0.1", "hold Fire1=1", "wait 0.1");
		Assert.True(GameObject.Find("EscMenu").activeSelf);
		Assert.Equal(CursorLockMode.None, Cursor.lockState);
		// While the pause menu is open, holding Fire1 must spawn no bullets.
		Assert.Equal(0, Play.Count("Bullet(Clone)"));

		Play.Run("hold Fire1=0", "key Escape", "wait 0.1");
		Assert.Null(GameObject.Find("EscMenu"));
		Assert.Equal(CursorLockMode.Confined, Cursor.lockState);

		Play.Run("click quit");
		Assert.True(Engine.quit);
	}

	[Fact]
	public void PlayersStayFrozenUntilTheRoundRunsThenMoveAndTurnToTheMouse()
	{
		Play.Start("click start", "hold Horizontal=1", "wait 0.5");
		Vector3 start = Play.Local.transform.position;
		// Horizontal is held before the round starts, but the player must still stand on a respawn
		// point in x and z.
		Assert.Contains(GameObject.FindGameObjectsWithTag("Respawn"), r => r.transform.position.x == start.x && r.transform.position.z == start.z);

		Play.Run("remote join", "click startend", "hold Horizontal=0 Vertical=1", "mouse 400 500", "wait 1", "hold Vertical=0", "wait 1");
		Vector3 moved = Play.Local.transform.position - start;
		// Vertical is held for 1 s and then released for 1 s, and the forward travel must fall
		// within 3.5 to 4.8 units.
		Assert.InRange(moved.z, 3.5f, 4.8f);
		Assert.Equal(344f, Play.Local.transform.eulerAngles.y, 0);
		// The main camera is expected 20 units straight above the local player.
		Assert.Equal(0f, Vector3.Distance(GameObject.Find("Main Camera").transform.position, Play.Local.transform.position + new Vector3(0, 20, 0)), 1);
		Assert.Equal("Anonymous", GameObject.Find("NameTag(Clone)").transform.GetChild(1).GetComponent<TextMesh>().text);
		// The player's first child must be tinted away from plain white.
		Assert.NotEqual(new Color(1, 1, 1), Play.Local.transform.GetChild(0).GetComponent<Renderer>().material.color);
	}
}
