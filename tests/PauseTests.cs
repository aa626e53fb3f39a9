/*
 * Tests the pause and level-select menu two ways: end to end through Game.Play with scripted
 * input, checking logged UI text, the order of scene loads and the saved JSON files; and
 * in-process on a live mobile menu, reading BasicLevelSelect's private fields and methods by
 * reflection. Each test instance owns a mobile InProcess game, which Dispose releases after the
 * test. The in-process tests call OpenMobileMenu first, so a level is running and paused before
 * the menu is inspected.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The pause / level select menu through the host program, and its rules in-process.</summary>
public class PauseTests : IDisposable
{
	/// <summary>
	/// Passes the three title cards, moves right to the Funtown card and starts its first level,
	/// which the scene list in the first test confirms.
	/// </summary>
	const string ToLevel = "Return\n\nReturn\n\nReturn\n\nRightArrow\n30:\nReturn\n60:\n";
	// Mobile: three taps pass the logo cards, a swipe left goes to Funtown.
	const string Tap = "touch Began 640 360\ntouch Ended 640 360\n";
	const string ToLevelMobile = Tap + "\n" + Tap + "\n" + Tap + "\ntouch Began 900 360\ntouch Ended 600 360\n30:\nReturn\n60:\n30:\n";

	static string Times(string s, int n)
	{
		// Repeats a script fragment; Times("DownArrow\n\n", 10) gives ten presses, each followed
		// by an empty line.
		return string.Concat(Enumerable.Repeat(s, n));
	}

	[Fact]
	public void PauseListsLevelsLoadsExitsAndContinues()
	{
		// Desktop: locked level refused, continue, the level's stats after it is beaten, exit to the menu.
		var game = new Game().Play(ToLevel + "Escape\n5:\n" + Times("DownArrow\n\n", 10) + "Return\n5:\nEscape\n"
			+ "500: RightShift\n260:\nEscape\n5:\nUpArrow\n5:\n" + Times("DownArrow\n\n", 47) + "Return\n10:\n");
		Assert.Contains("] Message: BEAT 8/10 LEVELS OF ACT I TO OPEN", game.Output);
		Assert.Contains("] LevelText: SELECT A LEVEL", game.Output);
		Assert.Contains("] DeathCount: DEATHS: 0", game.Output);
		Assert.Contains("] AtomikCount: NOT BEATEN YET", game.Output);
		Assert.Contains("] AtomikCount: ATOMIKS: 2/2", game.Output);
		// Scene lines begin with "== scene " (nine characters), so Substring(9) leaves only the
		// scene name.
		var scenes = game.Output.Split('\n').Where(l => l.StartsWith("== scene")).Select(l => l.Substring(9)).ToArray();
		Assert.Equal(new[] { "Menu", "Funtown/Funtown01", "Funtown/Funtown02", "Menu" }, scenes);
		// Mobile: continue (the level runs to its end), drag the list up three rows from level 2 and tap: level 5; exit.
		game = new Game().Play(ToLevelMobile + "click PauseButton\n10:\nclick Continue\n700:\nclick PauseButton\n10:\n"
			+ "touch Began 640 300\ntouch Moved 640 324\ntouch Moved 640 348\ntouch Moved 640 372\ntouch Ended 640 372\n40:\n" + Tap + "60:\nclick PauseButton\n10:\nclick Exit\n10:\n", true);
		scenes = game.Output.Split('\n').Where(l => l.StartsWith("== scene")).Select(l => l.Substring(9)).ToArray();
		Assert.Equal(new[] { "Menu", "Funtown/Funtown01", "Funtown/Funtown02", "Funtown/Funtown05", "Menu" }, scenes);
	}

	[Fact]
	public void MobileTogglesSetVolumesAndSixteenUnlock()
	{
		var game = new Game().Play(ToLevelMobile + "click PauseButton\n10:\nclick SoundToggle\n5:\n", true);
		Assert.Contains("\"SoundVol\": 0", game.Save("prefs.json"));
		game.Play(ToLevelMobile + "click PauseButton\n10:\n" + Times("click SoundToggle\n\nclick MusicToggle\n\n", 8) + "5:\n", true);
		Assert.Contains("\"Unlocked\":true", game.Save("savegame.json"));
		// The rebuilt menu shows the current level beaten with all its atomiks.
		Assert.Equal("ATOMIKS: 2/2", game.Last("AtomikCount"));
	}

	[Fact]
	public void SettingsRowsSetVolumesAndRebindGunForTheNextRun()
	{
		var game = new Game().Play(ToLevel + "30:\nEscape\n5:\n" + Times("DownArrow\n\n", 41) + "LeftArrow\n\nDownArrow\n\nLeftArrow\n\nLeftArrow\n\n"
			+ "DownArrow\n\nDownArrow\n\nReturn\n\nX\n\n5:\n");
		Assert.Equal("X", game.Last("Value"));
		var prefs = game.Save("prefs.json");
		Assert.Contains("\"SoundVol\": 3", prefs);
		Assert.Contains("\"MusicVol\": 2", prefs);
		Assert.Contains("ControlBindings", prefs);
		Assert.Contains("Gun\\\":[\\\"Key:X\\\"]", prefs);
		game.Play(ToLevel + "400: X\n");
		Assert.Equal("2", game.Last("Collected"));
		game.Play(ToLevel + "400: RightShift\n");
		Assert.Equal("0", game.Last("Collected"));
	}

	[Fact]
	public void FocusLossPausesAndVSyncProbeStaysOff()
	{
		var game = new Game().Play(ToLevel + "150:\nfocus off\n10:\nfocus on\n10:\nEscape\n600:\n");
		Assert.Contains("] LevelText: SELECT A LEVEL", game.Output);
		Assert.Contains("completed level=Funtown/Funtown01", game.Output);
		Assert.Matches(@"Time: (2|1\.9999\d*), Threshold: 1\.8", game.Output);
		Assert.DoesNotContain("Overriding VSync", game.Output);
	}

	#region Rules, in-process on a live mobile pause menu
	/// <summary>
	/// Combines both visibilities with both instance and static, so one set of flags finds private
	/// instance fields such as items and index as well as static methods such as FromIndex.
	/// </summary>
	static readonly BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

	static object Get(object o, string name)
	{
		// The lookup is always on BasicLevelSelect, so fields it declares are found even when o is
		// a MobileLevelSelect.
		return typeof(BasicLevelSelect).GetField(name, Any).GetValue(o);
	}

	readonly InProcess game = new InProcess(mobile: true);

	MobileLevelSelect OpenMobileMenu()
	{
		// Runs a few frames of the level before pausing, then a few more so that Player.Paused is
		// set and the pause menu exists.
		game.Level("Funtown/Funtown01").Run(4);
		game.P.Pause();
		game.Run(3);
		Assert.True(Player.Paused);
		// The cast holds because the game was created with mobile set.
		return (MobileLevelSelect)BasicLevelSelect.PauseMenu;
	}

	public void Dispose()
	{
		game.Dispose();
	}

	[Fact]
	public void RowsAndScrollMapBackToEachLevel()
	{
		var menu = OpenMobileMenu();
		var items = (System.Collections.Generic.List<Component>)Get(menu, "items");
		var fromIndex = typeof(BasicLevelSelect).GetMethod("FromIndex", Any);
		var isIndex = typeof(BasicLevelSelect).GetMethod("IsIndex", Any);
		var update = typeof(MobileLevelSelect).GetMethod("UpdateMenu", Any);
		// Rows that are not levels, such as headers or settings, must make IsIndex false; only
		// LevelItem rows make it true.
		for (int r = 0; r < items.Count; r++) Assert.Equal(items[r] is LevelItem, (bool)isIndex.Invoke(null, new object[] { r }));
		for (int i = 0; i < 41; i++)
		{
			var row = (int)fromIndex.Invoke(null, new object[] { i });
			Assert.Equal(Talky.AllLevels.Where(l => l.WorldName == "Funtown").ElementAt(i).FullName, "Funtown/" + ((LevelItem)items[row]).levelname.text);
			// Scrolls so the target row is the current one: row 0 gives 1 (top) and the last row
			// gives 0, so UpdateMenu must map the position back to level i.
			menu.rect.verticalNormalizedPosition = 1 - (float)row / (items.Count - 1);
			update.Invoke(menu, null);
			Assert.Equal(i, (int)Get(menu, "index"));
		}
	}

	[Fact]
	public void ActsOpenWhenEnoughOfTheActBeforeAreBeaten()
	{
		var menu = OpenMobileMenu();
		var levels = Talky.AllLevels.Where(l => l.WorldName == "Funtown").ToArray();
		Func<int> open = () => { menu.BuildMenu(); return (int)Get(menu, "openLevels"); };
		// With nothing beaten, only act I's ten levels are open.
		Assert.Equal(10, open());
		for (int i = 0; i < 7; i++) GameState.Instance.Update(levels[i], 0, false);
		Assert.Equal(10, open());
		GameState.Instance.Update(levels[9], 0, false);
		// Beating levels[9] makes eight in act I, which opens act II.
		Assert.Equal(20, open());
		foreach (var i in new[] { 10, 11, 12, 13, 14, 15, 16, 17, 20, 21, 22, 23, 24, 25, 26, 27, 30, 31, 32, 33, 34, 35, 36, 37 }) GameState.Instance.Update(levels[i], 0, false);
		// Eight levels beaten in each later act open every act, up to 40 levels.
		Assert.Equal(40, open());
		GameState.Instance.Update(levels[40], 0, false);
		// The 41st level opens only after levels[40] itself is beaten.
		Assert.Equal(41, open());
	}

	[Fact]
	public void TogglerSwapsTheSpriteAndARepeatResetsTheUnlockCount()
	{
		var menu = OpenMobileMenu();
		var image = (Image)menu.SoundToggle.targetGraphic;
		// Inverting isOn fires the toggle's change handler, as a tap would.
		Action<Toggle> flip = t => t.isOn = !t.isOn;
		flip(menu.SoundToggle);
		Assert.Same(menu.SoundToggle.GetComponent<Toggler>().selectedSprite, image.sprite);
		// The same toggle twice resets the count; then 15 in turn are one short.
		flip(menu.SoundToggle);
		// A second flip of the same toggle clears the sprite again.
		Assert.Null(image.sprite);
		// Even i flips Music, so the run alternates Music and Sound and ends on Music, leaving the
		// Sound flip below as the sixteenth.
		for (int i = 0; i < 15; i++) flip(i % 2 == 0 ? menu.MusicToggle : menu.SoundToggle);
		Assert.False(GameState.Instance.Unlocked);
		flip(menu.SoundToggle);
		Assert.True(GameState.Instance.Unlocked);
	}
	#endregion
}
