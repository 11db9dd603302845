/*
 * Combat tests start a match with Play.Match, drive it through Play.Run script commands such as
 * holding Fire1, waiting seconds and moving or firing the remote player, and then check health,
 * clone counts, HUD text and scores. Many checks use ranges or a tolerance because damage and
 * timing come out of whole frame steps.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class CombatTests
{
	/// <summary>
	/// Passed as the attacker to TakeDamage so that a kill counts as self-inflicted.
	/// </summary>
	static NetworkInstanceId LocalId { get { return Play.Local.GetComponent<NetworkIdentity>().netId; } }

	static void Tap(int times)
	{
		// Each tap takes 0.2 s. Dropping Fire1 back to 0 makes the Input stub report GetButtonUp
		// on the next frame.
		for (int i = 0; i < times; i++) Play.Run("hold Fire1=1", "wait 0.1", "hold Fire1=0", "wait 0.1");
	}

	[Fact]
	public void PistolHitsDealAboutTwentyAndAKillRespawnsFiveSecondsLater()
	{
		Play.Match();
		Play.RemoteAhead(4);
		Tap(1);
		// A range of 78 to 82 means one pistol hit does 18 to 22 damage.
		Assert.InRange(Play.Remote.curHealth, 78, 82);
		Assert.Equal(1, Play.Count("BloodHit(Clone)"));
		Assert.Equal("Ammo: ∞", Play.Shown("Ammo"));

		// Six hits of at least 18 each come to at least 108, which kills the remote. Column 1 of
		// the host's score row holds kills.
		Tap(5);
		Assert.True(Host.Remote().GetComponent<Movement>().GetRespawning());
		Assert.False(Host.Remote().transform.GetChild(0).gameObject.activeSelf);
		Assert.Equal("1", Play.Controller.GetPlayerScores()[0, 1]);

		// After 5 s the remote is back at full health, its model child is active again, it stands
		// on a Respawn point and it holds the pistol.
		Play.Run("wait 5");
		Assert.Equal(100, Play.Remote.curHealth);
		Assert.True(Host.Remote().transform.GetChild(0).gameObject.activeSelf);
		Assert.Contains(GameObject.FindGameObjectsWithTag("Respawn"), r => Vector3.Distance(r.transform.position, Host.Remote().transform.position) < 0.01f);
		Assert.Equal("Pistol", Host.Remote().GetComponent<Shooting>().currentWeapon.weaponName);
	}

	[Fact]
	public void PistolFiresOnceAPressAnAutomaticWeaponAtItsFireRate()
	{
		Play.Match();
		// A full second of holding Fire1 still gives one bullet, because the pistol fires once per
		// press.
		Play.Run("hold Fire1=1", "wait 1");
		Assert.Equal(1, Play.Count("Bullet(Clone)"));

		Weapon flamer = Play.Arm("Flamer");
		Play.Run("wait 0.5", "hold Fire1=0", "wait 0.02");
		// 5 or 6 flamer rounds go in 0.5 s, and each round makes 3 Flame clones. For example, 55
		// left means 15 flames.
		Assert.InRange(flamer.magSize, 54, 55);
		Assert.Equal(3 * (60 - flamer.magSize), Play.Count("Flame(Clone)"));
		Assert.Equal("Ammo: " + flamer.magSize, Play.Shown("Ammo"));
	}

	[Fact]
	public void AnEmptyWeaponGivesWayToThePistol()
	{
		Play.Match();
		Play.Arm("RPG").magSize = 1;
		// With one round, the first frame fires a missile while the RPG is still held. The pistol
		// takes over within the next 0.04 s.
		Play.Run("hold Fire1=1", "wait 0.02");
		Assert.Equal("RPG", Play.Local.GetComponent<Shooting>().currentWeapon.weaponName);
		Assert.Equal(1, Play.Count("Missile(Clone)"));

		Play.Run("wait 0.04");
		Assert.Equal("Pistol", Play.Local.GetComponent<Shooting>().currentWeapon.weaponName);
	}

	[Fact]
	public void AShotFlashesTheMuzzleAndTheShootersMinimapDot()
	{
		Play.Match();
		Muzzleflash flash = Play.Local.GetComponent<Shooting>().currentWeapon.muzzleFlash;
		Tap(1);
		Assert.Equal(1, flash.ps.plays);
		Assert.InRange(flash.l.intensity, 4, 8);
		Play.Run("wait 0.5");
		Assert.True(flash.l.intensity <= 0);

		MinimapDot[] dots = Engine.Objects.Select(o => o.GetComponent<MinimapDot>()).Where(d => d != null).ToArray();
		Play.Run("wait 1", "remote fire", "wait 0.02");
		Assert.Equal(1, dots.Count(d => d.GetComponent<Renderer>().material.color.a > 0.9f));
		Assert.Equal(Host.Remote().transform.position.x, dots.Single(d => d.GetComponent<Renderer>().material.color.a > 0.9f).transform.position.x);
	}

	[Fact]
	public void RemoteShotLowersTheLocalHealthText()
	{
		Play.Match();
		Play.RemoteAhead(3);
		Play.Run("remote at " + (Play.Local.transform.position.x + 3) + " " + Play.Local.transform.position.z + " 254", "remote fire", "wait 0.3");

		Assert.InRange(Play.Local.GetComponent<Health>().curHealth, 78, 82);
		// The HP text rounds up, so 79.2 shows as 80.
		Assert.Equal("HP: " + Mathf.Ceil(Play.Local.GetComponent<Health>().curHealth) + " / 100", Play.Shown("HP"));
	}

	[Fact]
	public void ASpawnerHandsOutARandomWeaponAfterFiveSeconds()
	{
		Play.Match();
		ItemSpawner spawner = Host.Find<ItemSpawner>();
		Assert.Equal(0, spawner.itemSlot.childCount);
		Play.Run("wait 4");
		Assert.Equal(1, spawner.itemSlot.childCount);
		Assert.True(spawner.transform.GetChild(0).gameObject.activeSelf);
		string item = spawner.itemSlot.GetChild(0).GetComponent<Weapon>().weaponName;

		// Standing on the spawner picks up the same weapon it showed, empties the slot and hides
		// the spawner's first child.
		Play.Local.transform.position = spawner.transform.position;
		Play.Run("wait 0.1");
		Assert.Equal(item, Play.Local.GetComponent<Shooting>().currentWeapon.weaponName);
		Assert.Equal(0, spawner.itemSlot.childCount);
		Assert.False(spawner.transform.GetChild(0).gameObject.activeSelf);
	}

	[Fact]
	public void ExplosionDamageFallsOffLinearlyAndAWallBlocksIt()
	{
		Play.Match();
		GameObject explosion = Play.Prefab(Play.Arm("RPG"));
		// The local player is 3 units from the blast and takes 150 × (1 − 3/5) = 60. The remote is
		// 4 units away, still inside the 5-unit reach, yet it must stay at 100 with no push.
		Play.Run("remote at -3 0 0");
		Play.Local.transform.position = new Vector3(-7, 0, 3);
		Object.Instantiate(explosion, new Vector3(-7, 0, 0), Quaternion.identity);
		Play.Run("wait 0.04");

		Assert.Equal(100, Play.Remote.curHealth);
		Assert.Equal(100 - 150 * (1 - 3 / 5f), Play.Local.GetComponent<Health>().curHealth, 1);
		// The push points away from the blast centre at z 0, toward the player's z of 3.
		Assert.True(Play.Local.GetComponent<Rigidbody>().velocity.z > 0);
		Assert.Equal(0, Host.Remote().GetComponent<Rigidbody>().velocity.magnitude);
	}

	[Fact]
	public void MissilesExplodeOnImpactAndGrenadesAfterTheirFuse()
	{
		Play.Match();
		Play.Arm("RPG");
		Play.RemoteAhead(4);
		Tap(1);
		Light light = GameObject.Find("Explosion(Clone)").GetComponent<Light>();
		Assert.True(Play.Remote.curHealth < 50);
		Play.Run("wait 1");
		Assert.True(light.intensity <= 0);

		Play.Arm("Grenade");
		// The grenade still exists 2.5 s after release and is gone by 3 s, where its explosion
		// joins the RPG's for a count of 2.
		Play.Run("remote at 0 0 0", "hold Fire1=1", "wait 0.1", "hold Fire1=0", "wait 2.5");
		Assert.Equal(1, Play.Count("GrenadeBullet(Clone)"));
		Play.Run("wait 0.5");
		Assert.Equal(0, Play.Count("GrenadeBullet(Clone)"));
		Assert.Equal(2, Play.Count("Explosion(Clone)"));
	}

	[Fact]
	public void FlamesLeaveFireThatBurnsTwentyASecond()
	{
		Play.Match();
		Play.RemoteAhead(3);
		Play.Arm("Flamer");
		Tap(1);
		Assert.True(Play.Count("Fire(Clone)") > 0);

		GameObject fire = Play.Prefab(Play.Local.GetComponent<Shooting>().currentWeapon);
		Play.Run("remote at 10 0 0", "wait 1");
		float before = Play.Remote.curHealth;
		Object.Instantiate(fire, Host.Remote().transform.position, Quaternion.identity);
		Play.Run("wait 0.4");
		// The expected loss is 20 × 0.38 = 7.6, checked to one decimal place.
		Assert.Equal(before - 20 * 0.38f, Play.Remote.curHealth, 1);

		// Forty fires 3 units apart, far from the players, must fall to between 3 and 15 within a
		// second.
		for (int i = 0; i < 40; i++) Object.Instantiate(fire, new Vector3(50 + 3 * i, 0, 50), Quaternion.identity);
		Play.Run("wait 1");
		Assert.InRange(Engine.Objects.Count(o => o.GetComponent<Fire>() != null), 3, 15);
	}

	[Fact]
	public void HealthShowsMidAndDeathLooksAndASelfKillCountsADeathOnly()
	{
		Play.Match("type nickname Ann");
		Health health = Play.Local.GetComponent<Health>();
		// 60 damage leaves 40. The mid-HP objects show, and the objects hidden on death are still
		// active at this point.
		health.TakeDamage(60, LocalId);
		Play.Run("wait 0.02");
		Assert.Equal("HP: 40 / 100", Play.Shown("HP"));
		Assert.True(health.setActiveOnMidHP[0].activeSelf);
		Assert.False(health.setInctiveOnDeath[0].activeSelf);

		// A second 60 would go below zero, but the text shows 0. The row is found by nickname
		// because row order is not fixed; a self-kill scores 0 kills and 1 death.
		health.TakeDamage(60, LocalId);
		Play.Run("wait 0.02");
		Assert.Equal("HP: 0 / 100", Play.Shown("HP"));
		Assert.False(Play.Local.GetComponent<Collider>().enabled);
		Assert.NotNull(GameObject.Find("DeathFX(Clone)"));
		string[,] scores = Play.Controller.GetPlayerScores();
		int ann = scores[0, 0] == "Ann" ? 0 : 1;
		Assert.Equal(new[] { "0", "1" }, new[] { scores[ann, 1], scores[ann, 2] });
	}

	[Fact]
	public void TheCameraFollowsTheKillerWhileDead()
	{
		Play.Match();
		Play.Local.GetComponent<Health>().TakeDamage(100, Host.Remote().GetComponent<NetworkIdentity>().netId);
		Play.Run("wait 2");
		Vector3 camera = GameObject.Find("Main Camera").transform.position;
		// After 2 s the main camera sits over the killer in x and z, and the minimap camera
		// matches its x at a height of 60.
		Assert.Equal(0, Vector2.Distance(new Vector2(camera.x, camera.z), new Vector2(Host.Remote().transform.position.x, Host.Remote().transform.position.z)), 1);
		Assert.Equal(camera.x, GameObject.Find("Minimap Camera").transform.position.x, 1);
		Assert.Equal(60, GameObject.Find("Minimap Camera").transform.position.y);
	}

	[Fact]
	public void HitEffectsPlayARandomSoundAndFootstepsCloseTogetherPlayOnce()
	{
		Play.Match();
		Play.RemoteAhead(4);
		Tap(1);
		PlayRandomSFX hit = GameObject.Find("BloodHit(Clone)").GetComponent<PlayRandomSFX>();
		Assert.Contains(hit.GetComponent<AudioSource>().lastPlayed, hit.sfx);

		AnimationEventHandler feet = Play.Local.transform.GetChild(0).GetComponent<AnimationEventHandler>();
		AudioSource source = feet.GetComponent<AudioSource>();
		feet.PlayFootStep();
		// Clearing lastPlayed makes any later footstep sound visible. A step 0.1 s after the first
		// plays nothing, but one 0.22 s after it plays, so the gap needed lies between those two
		// times.
		source.lastPlayed = null;
		Play.Run("wait 0.1");
		feet.PlayFootStep();
		Assert.Null(source.lastPlayed);
		Play.Run("wait 0.12");
		feet.PlayFootStep();
		Assert.NotNull(source.lastPlayed);
	}
}
