// The host's scenes, built in code as a scene file would hold them: the menu, and one generic level for any
// level name, laid out from the level data (src/Resources/Worlds.json). No game logic lives here.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Read once, when the class is first used: every world's Levels array from Worlds.json,
	/// flattened in file order into one array that both Exists and Build search by FullName.
	/// </summary>
	static readonly JObject[] levelData = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Worlds.json")))["Worlds"].SelectMany(w => w["Levels"]).Cast<JObject>().ToArray();
	/// <summary>
	/// Names for menu cards 4 to 6, in card order; each also names that card's talky prefab.
	/// </summary>
	static readonly string[] worlds = { "Funtown", "Lunar", "Lava" };

	public static bool Exists(string name)
	{
		// An exact, case-sensitive match on FullName; this is the check that keeps the First call
		// in Build from throwing on an unknown name.
		return name == "Menu" || levelData.Any(l => (string)l["FullName"] == name);
	}

	public static void Build(string name)
	{
		// The header line the host prints for each scene load, before any object is created.
		Console.WriteLine("== scene " + name);
		if (name == "Menu") Menu();
		else Level(levelData.First(l => (string)l["FullName"] == name));
	}

	#region Parts
	/// <summary>
	/// Every object gets a RectTransform; SetParent with worldPositionStays false keeps x and y as
	/// local values under the parent, and z is left at 0.
	/// </summary>
	static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y);
		return go;
	}

	static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component
	{
		return Go(name, parent, x, y).AddComponent<T>();
	}

	static Button Button(string name, Transform parent)
	{
		var button = Add<Button>(name, parent);
		// The Image becomes the target graphic; Button and Toggle each give their object one.
		button.targetGraphic = button.gameObject.AddComponent<Image>();
		return button;
	}

	static Toggle Toggle(string name, Transform parent)
	{
		var toggle = Add<Toggle>(name, parent);
		toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
		// The Toggler gets its own sprite object so its selected state has something to show.
		toggle.gameObject.AddComponent<Toggler>().selectedSprite = new Sprite();
		return toggle;
	}

	/// <summary>An inactive root: what lies under it is a prefab, which never runs until it is cloned.</summary>
	static Transform Prefabs()
	{
		var root = new GameObject("Prefabs");
		root.SetActive(false);
		return root.transform;
	}

	static GameObject TalkyPrefab(string world, Transform prefabs)
	{
		// Named world + "Talky" and parented under the inactive prefab root, so its Talky never
		// runs until it is cloned.
		var go = Go(world + "Talky", prefabs);
		go.AddComponent<Talky>().WorldName = world;
		return go;
	}

	static Color[] Palette(float hue)
	{
		// 64 colours, one per palette index: the hue steps 1/64 of a turn from hue and wraps at 1,
		// and the brightness cycles over 8 steps from 0.4 to 0.9. For hue 0.1 and i = 10: h = 0.1
		// + 10/64 = 0.256, b = 0.4 + 2/14 = 0.543.
		return Enumerable.Range(0, 64).Select(i => new HSBColor(new Color(1, 1, 1)) { h = (hue + i / 64f) % 1, s = 0.6f, b = 0.4f + (i % 8) / 14f, a = 1 }.ToColor()).ToArray();
	}

	/// <summary>
	/// Fills each empty engine-part field (sounds, particle systems, transforms, renderers, animators,
	/// colliders) with a child object holding that part, named after the field.
	/// </summary>
	static void Parts(Component owner)
	{
		foreach (var field in owner.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			var type = field.FieldType;
			// A field that is already set is skipped, so whatever a caller assigns before Parts is
			// kept; a caller that assigns after Parts overwrites it.
			if (field.IsNotSerialized || field.GetValue(owner) != null) continue;
			// The match is on exact type equality, so a field declared as a subtype or base type
			// of these is left empty.
			if (type == typeof(AudioSource) || type == typeof(ParticleSystem) || type == typeof(Transform) || type == typeof(Animator) || type == typeof(SpriteRenderer))
			{
				var go = Go(field.Name, owner.transform);
				// A Transform field takes the child's own transform; any other field takes a new
				// component added to the child.
				field.SetValue(owner, type == typeof(Transform) ? go.transform : go.AddComponent(type));
			}
		}
	}
	#endregion

	#region Menu
	static void Menu()
	{
		var prefabs = Prefabs();
		var canvas = Go("Canvas").transform;
		var cam = Go("MainCamera", null, 0, 0);
		cam.AddComponent<Camera>();
		var menu = cam.AddComponent<MenuCam>();
		Parts(menu);
		menu.mixer = new AudioMixer();
		menu.pulse = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
		menu.Play = new Sprite { name = "Play" };
		menu.Lock = new Sprite { name = "Lock" };
		menu.PlayChange = new Sprite { name = "PlayChange" };
		menu.Trial = new Sprite { name = "Trial" };
		menu.Nightmare = new Sprite { name = "Nightmare" };
		menu.Widget = new Material(Shader.Find("Widget"));
		menu.Section = new Material(Shader.Find("Section"));
		menu.overlay = new Texture2D(1, 1);
		menu.top = Add<Text>("Top", canvas);
		menu.bottom = Add<Text>("Bottom", canvas);
		menu.Credits = Add<Image>("Credits", canvas);
		menu.SwipeHand = Go("SwipeHand", canvas);
		menu.Leaderboard = Add<Image>("Leaderboard", canvas);
		menu.warnings = new Graphic[] { Add<Image>("Warning", canvas), Add<Image>("Epilepsy", canvas), Add<Image>("DemoWarning", canvas) };
		menu.GPG = Button("GPG", canvas);
		menu.GPGWindow = (RectTransform)Go("GPGWindow", canvas).transform;
		menu.PlayAchievementsButton = Button("Achievements", menu.GPGWindow);
		menu.PlayLeaderboardsButton = Button("Leaderboards", menu.GPGWindow);
		menu.PlaySignoutButton = Button("SignOut", menu.GPGWindow);
		menu.GiantDismissButton = Button("Dismiss", menu.GPGWindow);

		var board = Add<HighScores>("Board", canvas);
		board.gameObject.AddComponent<CanvasGroup>();
		board.gameObject.AddComponent<LeaderboardThing>();
		board.WorldTitle = Add<Text>("GlobalTitle", board.transform);
		board.WorldNames = Add<Text>("GlobalNames", board.transform);
		board.WorldScores = Add<Text>("GlobalScores", board.transform);
		board.WorldBox = Add<Image>("GlobalBox", board.transform);
		var friends = Go("Friends", board.transform).transform;
		board.FriendsTitle = Add<Text>("FriendsTitle", friends);
		board.FriendNames = Add<Text>("FriendNames", friends);
		board.FriendScores = Add<Text>("FriendScores", friends);
		board.FriendsBox = Add<Image>("FriendsBox", friends);
		menu.Scoreboard = board;

		// Cards: 4 logo / title cards, the 3 worlds, the credits card.
		menu.LogoCount = 4;
		// Eight cards 20 units apart on x: i = 0 to 3 are the logos, 4 to 6 the worlds and 7 the
		// credits card, matching LogoCount.
		for (int i = 0; i < 8; i++)
		{
			var world = i >= 4 && i < 7 ? worlds[i - 4] : null;
			var card = Add<LevelMarker>(world ?? (i < 4 ? "Logo" + i : "CreditsCard"), null, i * 20, 0);
			card.Basic = Palette(i / 8f);
			// Half a turn of hue from Basic; Palette wraps the hue, so card 5 gets 0.625 and
			// 1.125, which becomes 0.125.
			card.Nightmare = Palette(i / 8f + 0.5f);
			if (world != null)
			{
				// The card holds the Talky on the inactive prefab, not a live copy.
				card.talky = TalkyPrefab(world, prefabs).GetComponent<Talky>();
				card.Widget = Add<SpriteRenderer>(world + "Widget", card.transform, 0, 0);
				card.Widget.transform.localPosition = new Vector3(0, 0, 10);
				card.Widget.transform.localScale = new Vector3(4, 4, 1);
			}
			// Worlds keeps card order, so index 4 + w is world w.
			menu.Worlds.Add(card);
		}
	}
	#endregion

	#region Level
	/// <summary>
	/// The grid covers x = -20 to 159 and y = -10 to 11; a tile at (x, y) sits at index (x - Left)
	/// + (y - Bottom) * Length, so (20, 0) is 40 + 10 * 180 = 1840.
	/// </summary>
	const int Left = -20, Length = 180, Bottom = -10, Height = 22;
	// Tile ids, the index into palette.types: empty, solid, ramp up, ramp down, water.
	const int Solid = 1, RampUp = 2, RampDown = 3, Water = 6;

	static void Level(JObject data)
	{
		// A missing key reads as null and counts as false, as for LockedCamera.
		var water = (bool?)data["Water"] == true;
		var locked = (bool?)data["LockedCamera"] == true;
		var gun = (string)data["Gun"];
		var prefabs = Prefabs();

		var map = Add<LevelMap>("Map");
		map.talkyprefab = TalkyPrefab((string)data["WorldName"], prefabs);
		// A tile id indexes types, so Solid, RampUp, RampDown and Water map to 1, 2, 4 and 32.
		map.palette = new TilePalette { types = new[] { 0, 1, 2, 4, 16, 8, 32 } };
		map.width = Length;
		map.height = Height;
		map.origin = new Vector2(Left, Bottom);
		map.tiles = new int[Length * Height];
		// A coordinate outside the grid throws, or lands in a neighbouring row when only x runs
		// past the edge.
		Action<int, int, int> tile = (x, y, id) => map.tiles[(x - Left) + (y - Bottom) * Length] = id;
		// The floor (lower in a water level, under the surface at y = 0), with a ramp up and down onto a step.
		var floor = water ? -4 : -1;
		for (int x = Left; x < Left + Length; x++) tile(x, floor, Solid);
		// A one-tile-high step from x = 20 to 27, with a ramp at each end.
		tile(20, floor + 1, RampUp);
		for (int x = 21; x < 27; x++) tile(x, floor + 1, Solid);
		tile(27, floor + 1, RampDown);
		if (!locked)
		{
			// A tunnel roof from x = 56 to 105, water hanging under it at 60-63 and a wall hanging from it at 100:
			// reached only by flying up (or flipping gravity).
			for (int x = 56; x < 106; x++) tile(x, 9, Solid);
			// A 4 by 2 block of water at y = 7 and 8, hanging straight under the roof at y = 9.
			for (int x = 60; x < 64; x++) for (int y = 7; y < 9; y++) tile(x, y, Water);
			// A two-tile-wide wall filling y = 5 to 8, so it meets the roof.
			for (int y = 5; y < 9; y++) { tile(100, y, Solid); tile(101, y, Solid); }
		}

		// Checkpoints: one behind the start, the start, two on the way and the goal.
		float[] checks = { -4, 0, 40, 80, 120 };
		for (int i = 0; i < checks.Length; i++)
		{
			var poi = Add<POI>("Checkpoint" + i, null, checks[i], 0.1f);
			poi.Checkpoint = true;
			// Only checkpoint 1, at x = 0, overrides the start.
			poi.OverrideStart = i == 1;
		}
		Add<POI>("PaletteStart", null, 0, 0).Palette = Palette(0.1f);
		Add<POI>("PaletteEnd", null, 120, 0).Palette = Palette(0.6f);

		// The level's atomiks, spread along the way at shooting height.
		var coins = (int)data["TotalCoins"];
		for (int i = 0; i < coins; i++)
		{
			// Spaced 100 / coins apart from x = 10; 4 coins sit at 10, 35, 60 and 85, and with 0
			// coins the loop adds none.
			var atomik = Add<ParticleCollision>("Atomik" + i, null, 10 + i * 100f / coins, 0.9f);
			atomik.gameObject.AddComponent<SpriteRenderer>();
			atomik.gameObject.AddComponent<Collider2D>().isTrigger = true;
			atomik.sound = atomik.gameObject.AddComponent<AudioSource>();
		}

		var camera = Add<CameraMan>("LevelCamera");
		camera.gameObject.AddComponent<Camera>();
		camera.locked = locked;
		// The Splash object exists only in a water level.
		if (water) Add<Splash>("Water");

		var hud = Add<CanvasScaler>("HUD").transform;
		var tally = Add<Tally>("Tally", hud);
		// Parts runs before holder and Holder are set; a RectTransform field is not a match for
		// Parts anyway.
		Parts(tally);
		tally.holder = Go("Holder", tally.transform);
		tally.Holder = (RectTransform)tally.holder.transform;
		tally.hud = tally.gameObject.AddComponent<CanvasGroup>();
		tally.collected = new[] { Add<Counter>("Collected", tally.holder.transform), Add<Counter>("Collected2", tally.holder.transform) };
		tally.total = new[] { Add<Counter>("Total", tally.holder.transform), Add<Counter>("Total2", tally.holder.transform) };
		// Each of the four counters gets its own Text.
		foreach (var counter in tally.collected.Concat(tally.total)) counter.gameObject.AddComponent<Text>();
		tally.pause = Button("PauseButton", hud);
		tally.restart = Button("RestartButton", hud);
		tally.NotificationBox = Go("NotificationBox", hud);
		tally.WorldMessage = Add<Text>("WorldMessage", tally.NotificationBox.transform);
		tally.NotificationTitle = Add<Text>("NotificationTitle", tally.NotificationBox.transform);
		tally.TrialBox = Go("TrialBox", hud);
		foreach (var name in new[] { "AtomikScore", "DeathScore", "LevelScore", "TotalScore", "TrialBoxTitle", "AtomikLabel", "DeathLabel" })
		{
			// Each name must be a public field of Tally, or GetField returns null and SetValue
			// throws.
			typeof(Tally).GetField(name).SetValue(tally, Add<Text>(name, tally.TrialBox.transform));
		}

		// Both pause menus are built once, into the inactive prefab root, and every player gets
		// the same two.
		var desktopPause = PauseMenu(false, prefabs);
		var mobilePause = PauseMenu(true, prefabs);
		Player active = null;
		// Both guns are always built on the same map; gun only chooses which one the kill zone
		// watches.
		foreach (var type in new[] { typeof(Minigun), typeof(Gravigun) })
		{
			var player = (Player)Go(type.Name).AddComponent(type);
			player.m = map;
			player.collider2D = player.gameObject.AddComponent<Collider2D>();
			player.collider2D.size = new Vector2(0.8f, 1.5f);
			// A height of 1.5 with an offset of 0.75 puts the collider's bottom edge at the
			// object's origin.
			player.collider2D.offset = new Vector2(0, 0.75f);
			// The body's own renderer (the Gravigun sets its flip on it).
			player.gameObject.AddComponent<SpriteRenderer>();
			player.spriterenderer = Add<SpriteRenderer>("Sprite", player.transform);
			player.bulletSys = Add<ParticleSystem>("Bullets", player.transform, 0.6f, 0.8f);
			player.bulletSys.transform.localRotation = Quaternion.Euler(0, 0, -90);
			player.downBulletSys = Add<ParticleSystem>("DownBullets", player.transform, 0.2f, 0.2f);
			player.downBulletSys.transform.localRotation = Quaternion.Euler(0, 0, 180);
			foreach (var sys in new[] { player.bulletSys, player.downBulletSys })
			{
				sys.startSpeed = 40;
				sys.startLifetime = 0.6f;
			}
			// Parts comes after the bullet systems, so it skips them and fills only what is still
			// empty.
			Parts(player);
			player.mixer = new AudioMixer();
			player.regularSprite = new Texture2D(1, 1);
			player.shieldSprite = new Texture2D(1, 1);
			// Only the first 8 palette entries are kept.
			player.BulletRainbow = Palette(0.3f).Take(8).ToArray();
			player.ExplosionRainbow = Palette(0.8f).Take(8).ToArray();
			player.pauseprefab = desktopPause;
			player.mobilepauseprefab = mobilePause;
			// A gun name that matches neither type leaves active null.
			if (type.Name == gun) active = player;
		}

		// A spike to touch (a solid hazard) and a kill zone, both above the running line.
		var spike = Add<Collider2D>("Spike", null, 40, 4.5f);
		spike.size = new Vector2(1, 2);
		var zone = Add<KillTrigger>("KillZone", null, 80, 4.5f);
		zone.player = active;
		var area = zone.gameObject.AddComponent<Collider2D>();
		area.isTrigger = true;
		area.size = new Vector2(1, 2);
	}

	static GameObject PauseMenu(bool mobile, Transform prefabs)
	{
		var root = Go(mobile ? "MobilePause" : "DesktopPause", prefabs);
		var safe = Go("SafeArea", root.transform);
		var select = mobile ? Add<MobileLevelSelect>("LevelSelect", safe.transform) : Add<BasicLevelSelect>("LevelSelect", safe.transform);
		select.Panel = Go("Panel", select.transform);
		var panel = select.Panel.transform;
		select.rect = Add<ScrollRect>("List", panel);
		((RectTransform)select.rect.transform).sizeDelta = new Vector2(200, 240);
		select.rect.content = (RectTransform)Go("Content", select.rect.transform).transform;
		var row = Add<LevelItem>("Level", select.rect.content);
		row.levelname = Add<Text>("LevelName", row.transform);
		row.current = Add<Image>("Current", row.transform);
		row.progress = Add<Image>("Progress", row.transform);
		row.shield = Add<Image>("Shield", row.transform);
		// An inactive template: BasicLevelSelect clones it under its parent, rect.content, and
		// activates each clone.
		row.gameObject.SetActive(false);
		select.levelTemplate = row;
		select.headerTemplate = Add<Text>("Act", select.rect.content);
		select.headerTemplate.gameObject.SetActive(false);
		select.Message = Add<Text>("Message", panel);
		select.DeathCount = Add<Text>("DeathCount", panel);
		select.AtomikCount = Add<Text>("AtomikCount", panel);
		select.LevelText = Add<Text>("LevelText", panel);
		select.selecttop = Add<Image>("SelectTop", panel);
		select.selectbottom = Add<Image>("SelectBottom", panel);
		select.selectSound = Add<AudioSource>("SelectSound", select.transform);
		// Close to the #7DFFA8 markup that BasicLevelSelect.Highlight puts on selected names.
		select.Highlighted = new Color(0.49f, 1, 0.66f);
		select.Locked = new Color(0.5f, 0.5f, 0.5f);
		select.Basic = Color.white;
		select.Atomiks = new Color(1, 0.8f, 0.2f);
		// The mobile menu gets two toggles and two buttons; the desktop menu instead gets the
		// inactive settings row that CreateMenu clones into the Settings object.
		if (select is MobileLevelSelect m)
		{
			m.SoundToggle = Toggle("SoundToggle", panel);
			m.MusicToggle = Toggle("MusicToggle", panel);
			m.Exit = Button("Exit", panel);
			m.Dismiss = Button("Continue", panel);
		}
		else
		{
			var setting = Add<SettingsItem>("Setting", Go("Settings", panel).transform);
			setting.Label = Add<Text>("Label", setting.transform);
			setting.Setting = Add<Text>("Value", setting.transform);
			setting.gameObject.SetActive(false);
			select.settingTemplate = setting;
		}
		return root;
	}
	#endregion
}
