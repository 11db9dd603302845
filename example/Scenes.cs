// The host's scenes and prefabs, built in code: the objects carry the names, tags, child order and
// references that the scripts look up. There is no art: every asset is a blank placeholder.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Host's Show lists only objects on UILayer, and Make copies a parent's layer to its children.
	/// BulletLayer is given to every bullet prefab.
	/// </summary>
	public const int UILayer = 5, BulletLayer = 8;
	/// <summary>
	/// The menu and the HUD are handed this same mixer, so levels set in one scene are seen in the
	/// other and printed by Show.
	/// </summary>
	public static readonly AudioMixer mixer = new AudioMixer { name = "Mixer" };
	static readonly Sprite buttonOpen = new Sprite { name = "ButtonOpen" }, buttonClosed = new Sprite { name = "ButtonClosed" };
	/// <summary>
	/// These prefabs outlive Engine.Reset: MakePrefab takes them out of the engine's object list,
	/// so Reset never marks them destroyed.
	/// </summary>
	static GameObject player, itemSpawner;

	/// <summary>Registers the menu (the offline scene) and the arena (the online scene) and builds
	/// the prefabs once.</summary>
	public static void Setup()
	{
		// player is assigned at the very end of BuildPrefabs, so once every prefab exists, later
		// calls return at once. The scene registrations from the first call also remain, since
		// Reset does not clear them.
		if (player != null) return;
		// Asks the physics to skip collisions between two objects on the bullet layer.
		Physics.IgnoreLayerCollision(BulletLayer, BulletLayer);
		// The index becomes Application.loadedLevel when that scene loads: 0 for the menu, 1 for
		// the arena.
		Engine.RegisterScene("Menu", 0, BuildMenu);
		Engine.RegisterScene("Arena", 1, BuildArena);
		BuildPrefabs();
	}

	/// <summary>
	/// x and z are local coordinates on the ground plane, and y is always 0. A child is parented
	/// without moving its local position and takes its parent's layer, which puts every descendant
	/// of a UI root on UILayer.
	/// </summary>
	static GameObject Make(string name, GameObject parent = null, float x = 0, float z = 0, string tag = "Untagged")
	{
		var go = new GameObject(name) { tag = tag };
		if (parent != null)
		{
			go.transform.SetParent(parent.transform, false);
			go.layer = parent.layer;
		}
		go.transform.localPosition = new Vector3(x, 0, z);
		return go;
	}

	static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }
	/// <summary>
	/// MakePrefab removes the object and only the children it has at that moment from the scene;
	/// children made later stay live.
	/// </summary>
	static GameObject Prefab(GameObject go) { Engine.MakePrefab(go); return go; }
	static AudioClip[] Clips(params string[] names) { return names.Select(n => new AudioClip { name = n }).ToArray(); }

	static Text Label(string name, GameObject parent, string text)
	{
		Text label = Add<Text>(Make(name, parent));
		label.text = text;
		return label;
	}

	static InputField Field(string name, GameObject parent, string text)
	{
		InputField field = Add<InputField>(Make(name, parent));
		field.text = text;
		return field;
	}

	/// <summary>
	/// An inactive object, and everything under it, is skipped by the frame loop, Find, tag lookups
	/// and Host's Show until it is set active.
	/// </summary>
	static GameObject Hidden(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	static void BuildMenu()
	{
		// The NetworkManager is a root that scene changes keep, because Engine.Step spares objects
		// carrying one, so it lives on into the arena. player is already built, because Setup runs
		// BuildPrefabs before any scene is loaded.
		NetworkManager net = Add<NetworkManager>(Make("NetworkManager"));
		net.onlineScene = "Arena";
		net.offlineScene = "Menu";
		net.playerPrefab = player;

		GameObject ui = Make("Menu");
		ui.layer = UILayer;
		MainMenu menu = Add<MainMenu>(ui);
		menu.netManager = net;
		menu.mixer = mixer;
		menu.buttonOpen = buttonOpen;
		menu.buttonClosed = buttonClosed;
		menu.maps = new Toggle[0];
		menu.nickname = Field("Nickname", ui, "");
		// Three buttons sit at x 90, stacked by index: y is 100, 0 and -100, which replaces the
		// position Make gave. Each starts with the closed sprite.
		GameObject[] buttons = new[] { "JoinButton", "HostButton", "CreditsButton" }.Select((name, i) =>
		{
			GameObject button = Make(name, ui, 90);
			button.transform.localPosition = new Vector3(90, 100 - 100 * i, 0);
			Add<Image>(button).sprite = buttonClosed;
			return button;
		}).ToArray();
		menu.joinButton = buttons[0];
		menu.hostButton = buttons[1];
		menu.creditsButton = buttons[2];
		// The three submenus start hidden, and the fields and label built inside them are hidden
		// with them.
		menu.joinSettings = Hidden(Make("JoinSettings", ui));
		menu.joinGameIP = Field("JoinIP", menu.joinSettings, "");
		// Both ports start as 7777; every other field starts empty.
		menu.joinGamePort = Field("JoinPort", menu.joinSettings, "7777");
		menu.hostSettings = Hidden(Make("HostSettings", ui));
		menu.hostGamePort = Field("HostPort", menu.hostSettings, "7777");
		menu.hostTimeLimit = Field("TimeLimit", menu.hostSettings, "");
		menu.hostScoreLimit = Field("ScoreLimit", menu.hostSettings, "");
		menu.hostStartEndDelay = Field("StartEndDelay", menu.hostSettings, "");
		menu.hostAutoStartPlayers = Field("AutoStartPlayers", menu.hostSettings, "");
		menu.creditsMenu = Hidden(Make("Credits", ui));
		Label("Text", menu.creditsMenu, "Credits");
		menu.musicVolSlide = Add<Slider>(Make("MusicVolume", ui));
		menu.sfxVolSlide = Add<Slider>(Make("SFXVolume", ui));
	}

	static void BuildArena()
	{
		// The main camera sits 20 units up and turns 90 degrees about x to look straight down. The
		// minimap camera, 60 up, gets it as its CameraFollow target.
		GameObject mainCamera = Make("Main Camera");
		Add<Camera>(mainCamera);
		mainCamera.transform.position = new Vector3(0, 20, 0);
		mainCamera.transform.rotation = Quaternion.Euler(90, 0, 0);
		GameObject minimapCamera = Make("Minimap Camera");
		Add<Camera>(minimapCamera);
		Add<CameraFollow>(minimapCamera).target = mainCamera.transform;
		minimapCamera.transform.position = new Vector3(0, 60, 0);

		// The controller carries the GameController tag and holds the item spawner prefab.
		GameObject controller = Make("GameController", tag: "GameController");
		Add<NetworkIdentity>(controller);
		Add<GameController>(controller).itemSpawner = itemSpawner;
		// Four respawn points sit at the corners (±8, ±8) and two item spawn points at z 5 and -5,
		// told apart by tag. The wall is a sphere collider of radius 1.5 at x -5.
		Make("Respawn 1", null, -8, -8, "Respawn");
		Make("Respawn 2", null, 8, -8, "Respawn");
		Make("Respawn 3", null, -8, 8, "Respawn");
		Make("Respawn 4", null, 8, 8, "Respawn");
		Make("ItemSpawn 1", null, 0, 5, "ItemSpawn");
		Make("ItemSpawn 2", null, 0, -5, "ItemSpawn");
		Add<SphereCollider>(Make("Wall", null, -5, 0)).radius = 1.5f;

		GameObject canvas = Make("Canvas");
		canvas.layer = UILayer;
		HUDManager hud = Add<HUDManager>(canvas);
		hud.mixer = mixer;
		hud.cursorTexture = new Texture2D { name = "Crosshair" };
		// PlayerStatus's children come in this order: Background, Icon, HP, Ammo.
		GameObject status = Make("PlayerStatus", canvas);
		Make("Background", status);
		Make("Icon", status);
		Label("HP", status, "HP: 100 / 100");
		Label("Ammo", status, "Ammo: ∞");
		hud.serverIP = Label("ServerIP", canvas, "");
		hud.timeLimit = Label("TimeLimit", canvas, "");
		hud.scoreboard = Hidden(Make("Scoreboard", canvas));
		// Eight rows under the hidden scoreboard. In each, four Decor children come before Stats,
		// which holds the Name, Kills, Deaths and Ratio labels in that order.
		hud.players = Enumerable.Range(1, 8).Select(i =>
		{
			GameObject row = Make("Row " + i, hud.scoreboard);
			for (int k = 0; k < 4; k++) Make("Decor " + k, row);
			GameObject stats = Make("Stats", row);
			foreach (string column in new[] { "Name", "Kills", "Deaths", "Ratio" }) Label(column, stats, "");
			return row;
		}).ToArray();
		// Unlike the scoreboard and the Esc menu, RoundStartEnd starts visible, with a background,
		// a status label and the start/end button.
		hud.roundStartEnd = Make("RoundStartEnd", canvas);
		Make("Background", hud.roundStartEnd);
		Label("Status", hud.roundStartEnd, "");
		Add<Button>(Make("StartEndButton", hud.roundStartEnd));
		// The HUD's two sliders sit in the hidden Esc menu. Host's slide command still reaches
		// them through the HUD's fields, visible or not.
		hud.escMenu = Hidden(Make("EscMenu", canvas));
		Label("Title", hud.escMenu, "Paused");
		Add<Button>(Make("DisconnectButton", hud.escMenu));
		Add<Button>(Make("QuitButton", hud.escMenu));
		hud.musicVolSlide = Add<Slider>(Make("MusicVolume", hud.escMenu));
		hud.sfxVolSlide = Add<Slider>(Make("SFXVolume", hud.escMenu));
	}

	/// <summary>
	/// Builds a weapon prefab from the given numbers. infiniteAmmo is set for the Pistol alone,
	/// matched by name. The barrel is one unit ahead on z, with the muzzle flash under it and its
	/// light starting at intensity 0.
	/// </summary>
	static GameObject Weapon(string name, int magSize, float fireRate, GameObject bullet, float damage, int bulletsPerShot = 1, float spread = 0)
	{
		GameObject go = Make(name);
		Add<NetworkIdentity>(go);
		Weapon weapon = Add<Weapon>(go);
		weapon.weaponName = name;
		weapon.magSize = magSize;
		weapon.infiniteAmmo = name == "Pistol";
		weapon.fireRate = fireRate;
		weapon.bullet = bullet;
		weapon.damagePerBullet = damage;
		weapon.bulletsPerShot = bulletsPerShot;
		weapon.spread = spread;
		weapon.shootSFX = Clips(name + " shot")[0];
		GameObject barrel = Make("Barrel", go, 0, 1);
		weapon.barrel = barrel.transform;
		GameObject flash = Make("Muzzleflash", barrel);
		weapon.muzzleFlash = Add<Muzzleflash>(flash);
		weapon.muzzleFlash.l = Add<Light>(flash);
		weapon.muzzleFlash.l.intensity = 0;
		weapon.muzzleFlash.ps = Add<ParticleSystem>(flash);
		return Prefab(go);
	}

	/// <summary>
	/// Every bullet gets the bullet layer, a collider of radius 0.1 and a rigidbody with the given
	/// drag. kind then sets the flag that makes it a missile, flame or grenade, or sets nothing for
	/// a plain bullet.
	/// </summary>
	static GameObject Bullet(string name, float speed, GameObject hit, GameObject blood, Action<Bullet> kind, float drag = 0)
	{
		GameObject go = Make(name);
		go.layer = BulletLayer;
		Add<Rigidbody>(go).drag = drag;
		Add<SphereCollider>(go).radius = 0.1f;
		Bullet bullet = Add<Bullet>(go);
		bullet.bulletSpeed = speed;
		bullet.bulletHitGeneric = hit;
		bullet.bulletHitBlood = blood;
		kind(bullet);
		return Prefab(go);
	}

	/// <summary>
	/// The effect is not made a prefab here, so a caller can add children first, as BloodHit does.
	/// </summary>
	static GameObject Effect(string name, params string[] sounds)
	{
		GameObject go = Make(name);
		Add<AudioSource>(go);
		Add<ParticleSystem>(go);
		Add<PlayRandomSFX>(go).sfx = Clips(sounds);
		return go;
	}

	static void BuildPrefabs()
	{
		GameObject hitGeneric = Prefab(Effect("BulletHit", "Ricochet 1", "Ricochet 2"));
		// BloodHit's Particles and Decal must exist before Prefab, which takes out only the
		// children present at that moment.
		GameObject hitBlood = Effect("BloodHit", "Splat 1", "Splat 2");
		Make("Particles", hitBlood);
		Add<Projector>(Make("Decal", hitBlood));
		Prefab(hitBlood);

		GameObject explosion = Make("Explosion");
		Add<NetworkIdentity>(explosion);
		Add<AudioSource>(explosion);
		Add<Light>(explosion).intensity = 8;
		Explosion blast = Add<Explosion>(explosion);
		blast.explosionSFX = Clips("Boom");
		blast.range = 5;
		Prefab(explosion);

		GameObject fire = Make("Fire");
		Add<NetworkIdentity>(fire);
		// Fire starts silent and dark, at volume 0 and light intensity 0, with a trigger sphere of
		// radius 1.
		Add<AudioSource>(fire).volume = 0;
		SphereCollider fireArea = Add<SphereCollider>(fire);
		fireArea.radius = 1;
		fireArea.isTrigger = true;
		Fire burning = Add<Fire>(fire);
		burning.fireLight = Add<Light>(fire);
		burning.fireLight.intensity = 0;
		Prefab(fire);

		// The arguments are name, magSize, fireRate, bullet prefab, damage, bulletsPerShot and
		// spread, and each bullet prefab is built first as an argument. The Flamer sends three
		// bullets a shot with spread 15. The grenade has damagePerBullet 0, and its bullet is
		// slowed by drag 2.
		GameObject pistol = Weapon("Pistol", 1, 0.1f, Bullet("Bullet", 20, hitGeneric, hitBlood, b => { }), 20, 1, 1);
		GameObject rpg = Weapon("RPG", 3, 1, Bullet("Missile", 15, explosion, null, b => b.isMissile = true), 50);
		GameObject flamer = Weapon("Flamer", 60, 0.1f, Bullet("Flame", 10, fire, null, b => b.isFlamer = true), 5, 3, 15);
		GameObject grenade = Weapon("Grenade", 3, 1, Bullet("GrenadeBullet", 6, explosion, null, b => b.isGrenade = true, 2), 0);

		// The spawner gets a trigger sphere of radius 1, a hidden HasItem light and an ItemSlot
		// child, whose first child Host's Show reads. Its spawnable items are the RPG, Flamer and
		// grenade, not the pistol.
		itemSpawner = Make("ItemSpawner");
		Add<NetworkIdentity>(itemSpawner);
		SphereCollider pickupArea = Add<SphereCollider>(itemSpawner);
		pickupArea.radius = 1;
		pickupArea.isTrigger = true;
		Add<Light>(Hidden(Make("HasItem", itemSpawner)));
		ItemSpawner spawner = Add<ItemSpawner>(itemSpawner);
		spawner.itemSlot = Make("ItemSlot", itemSpawner).transform;
		spawner.spawnableItems = new[] { rpg, flamer, grenade };
		Prefab(itemSpawner);

		// The name tag, minimap marker and death effect become prefabs below, where each is
		// assigned. Until then they are in the scene list, and all leave it before Setup returns.
		GameObject nameTag = Make("NameTag");
		Add<TextMesh>(Make("Shadow", nameTag));
		Add<TextMesh>(Make("Text", nameTag));
		GameObject marker = Make("MinimapMarker");
		Add<Renderer>(marker);
		Add<MinimapDot>(marker);
		GameObject deathFX = Make("DeathFX");
		Add<ParticleSystem>(deathFX);

		// The player is built last, since Setup's guard tests player. Its children are Body and
		// Hand, then the hidden Damaged and Corpse, all added before Prefab(player) so they leave
		// the scene with it.
		player = Make("Player", tag: "Player");
		Add<NetworkIdentity>(player);
		Add<Rigidbody>(player).drag = 10;
		Add<SphereCollider>(player);
		Add<AudioSource>(player);
		Animator animator = Add<Animator>(player);
		GameObject model = Make("Body", player);
		Renderer body = Add<Renderer>(model);
		Add<AudioSource>(model);
		// The Body's AnimationEventHandler and the Movement each get their own footstep clips.
		Add<AnimationEventHandler>(model).footsteps = Clips("Step 1", "Step 2");
		GameObject hand = Make("Hand", player);
		hand.transform.localRotation = Quaternion.Euler(0, 16, 0);
		Movement movement = Add<Movement>(player);
		movement.nameTagPrefab = Prefab(nameTag);
		movement.animator = animator;
		movement.footsteps = Clips("Step 1", "Step 2");
		movement.playerRenderer = body;
		Shooting shooting = Add<Shooting>(player);
		shooting.hand = hand.transform;
		shooting.pistol = pistol;
		// The player's bullet is the pistol's, the plain Bullet prefab.
		shooting.bullet = pistol.GetComponent<Weapon>().bullet;
		shooting.animator = animator;
		shooting.minimapMarker = Prefab(marker);
		Health health = Add<Health>(player);
		health.canRespawn = true;
		health.deathFX = Prefab(deathFX);
		health.setInctiveOnDeath = new[] { model };
		health.setActiveOnMidHP = new[] { Hidden(Make("Damaged", player)) };
		health.setActiveOnDeath = new[] { Hidden(Make("Corpse", player)) };
		Prefab(player);
	}
}
