/*
 * Checks GameState's rules for coins, completion, deaths, unlocks, scores and the save file, all
 * inside this process. Each fact gets a new class instance, so a new InProcess whose fresh temp
 * folder holds that fact's savegame.json, and Dispose resets the engine and statics. Private
 * fields are reached by reflection: Levels and Worlds are read or edited directly, and instance is
 * set to null so the next GameState.Instance builds a new state from disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>GameState's rules, in-process, each test with its own save folder.</summary>
public class GameStateTests : IDisposable
{
	static readonly FieldInfo instance = typeof(GameState).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
	readonly InProcess game = new InProcess();

	public void Dispose()
	{
		game.Dispose();
	}

	/// <summary>
	/// First throws if no level has that FullName, which fails the test.
	/// </summary>
	static LevelConvo Level(string name)
	{
		return Talky.AllLevels.First(l => l.FullName == name);
	}

	static T Field<T>(GameState state, string name)
	{
		return (T)typeof(GameState).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(state);
	}

	[Fact]
	public void UpdateKeepsTheBestCompletionAndNeverLowersCoins()
	{
		var state = new GameState();
		var level = Level("Funtown/Funtown02");
		// Two coins with the third argument true give Shield; after a run with every coin and a
		// later run with it true, the level is Full, and the 1-coin run does not lower the kept
		// TotalCoins.
		state.Update(level, 2, true);
		Assert.Equal(Completion.Shield, state.CompletionLevel(level));
		state.Update(level, level.TotalCoins, false);
		state.Update(level, 1, true);
		Assert.Equal(Completion.Full, state.CompletionLevel(level));
		Assert.Equal(level.TotalCoins, state.CoinCount(level));
		Assert.True(state.Beaten(level));
		// A Nightmare clear counts apart from the normal one.
		var other = Level("Funtown/Funtown03");
		state.Update(other, 1, false, true);
		Assert.Equal(1, state.CoinCount(other, true));
		Assert.True(state.Beaten(other, true));
		Assert.Equal(0, state.CoinCount(other));
		Assert.False(state.Beaten(other));
	}

	[Fact]
	public void DieReportsTheHundredthDeath()
	{
		var state = new GameState();
		var level = Level("Funtown/Funtown01");
		// The first 99 deaths return false; ToList makes all 99 calls before the check.
		Assert.DoesNotContain(true, Enumerable.Range(0, 99).Select(i => state.Die(level)).ToList());
		Assert.True(state.Die(level));
	}

	[Fact]
	public void SanitizeCapsCoinsAndAddsMissingLevels()
	{
		var state = new GameState();
		var level = Level("Funtown/Funtown02");
		state.Update(level, 99, false);
		Field<LevelDictionary>(state, "Levels").Remove("Lava/Lava03");
		// The 99 coins are cut to the level's TotalCoins, and the Lava03 entry removed above comes
		// back unbeaten.
		state.Sanitize();
		Assert.Equal(level.TotalCoins, state.CoinCount(level));
		Assert.False(state.Beaten("Lava/Lava03"));
	}

	[Fact]
	public void UnlockEverythingLeavesTheOmegaLevelsLocked()
	{
		var state = new GameState();
		var omegas = new[] { "Funtown/Omegalith", "Lunar/OmegaBase", "Lava/Omegaton" };
		// The three Omega levels stay unbeaten at 0 coins; every other level ends beaten with all
		// its coins.
		state.UnlockEverything(Talky.AllLevels);
		Assert.All(Talky.AllLevels, l => Assert.Equal(!omegas.Contains(l.FullName), state.Beaten(l)));
		Assert.All(Talky.AllLevels, l => Assert.Equal(omegas.Contains(l.FullName) ? 0 : l.TotalCoins, state.CoinCount(l)));
	}

	[Fact]
	public void SetScoreKeepsOnlyANewBestAndItsHash()
	{
		var state = new GameState();
		Func<string> hash = () => Field<WorldDictionary>(state, "Worlds")["Lunar"].Session;
		state.SetScore("Lunar", 1200);
		var first = hash();
		// 800 is below the kept 1200, so the score and its Session hash stay; 1500 is a new best
		// and replaces both.
		state.SetScore("Lunar", 800);
		Assert.Equal(1200, state.GetScore("Lunar"));
		Assert.Equal(first, hash());
		state.SetScore("Lunar", 1500);
		Assert.Equal(1500, state.GetScore("Lunar"));
		Assert.NotNull(first);
		Assert.NotEqual(first, hash());
	}

	[Fact]
	public void LoadKeepsPairedEntriesAndStartsAfreshFromAnUnreadableFile()
	{
		var level = Level("Funtown/Funtown01");
		GameState.Instance.Update(level, 2, false);
		var path = Path.Combine(Application.persistentDataPath, "savegame.json");
		// The save is UTF-16 text, so it is read and rewritten with Encoding.Unicode.
		var text = File.ReadAllText(path, Encoding.Unicode);
		Assert.Contains("\"Worlds\":{\"keys\":[]", text);
		// A world key without a value.
		File.WriteAllText(path, text.Replace("\"Worlds\":{\"keys\":[]", "\"Worlds\":{\"keys\":[\"Extra\"]"), Encoding.Unicode);
		instance.SetValue(null, null);
		// The unpaired key does not stop the rest from loading: the 2 coins remain.
		Assert.Equal(2, GameState.Instance.CoinCount(level));
		// Cut short.
		File.WriteAllText(path, text.Substring(0, text.Length / 2), Encoding.Unicode);
		instance.SetValue(null, null);
		// Half a file cannot be parsed, so the state starts empty.
		Assert.Equal(0, GameState.Instance.CoinCount(level));
	}

	[Fact]
	public void ClearWipesTheSave()
	{
		var level = Level("Lunar/Lunar02");
		GameState.Instance.Update(level, 3, true);
		GameState.Instance.SetCurrent(level, false);
		GameState.Instance.Clear();
		// Nulling instance reloads from disk, so the checks below show that Clear wiped the file
		// and not only the state in memory.
		instance.SetValue(null, null);
		Assert.Equal(0, GameState.Instance.CoinCount(level));
		Assert.False(GameState.Instance.Beaten(level));
		Assert.Null(GameState.Instance.GetCurrent("Lunar"));
	}
}
