/*
 * Plays levels two ways. Game starts the Example program in its own process with a script of input
 * lines and its own save folder, and the tests then read its printed Text values, log lines and
 * savegame.json. InProcess builds a level here and steps the engine one frame at a time, so tests
 * can call Player and Rollider members, private ones through reflection, and check positions and
 * counters directly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Playing a level: through the host program, and the level rules in-process.</summary>
public class LevelTests
{
	/// <summary>
	/// Brings a new save from the title screen into Funtown/Funtown01, as the completed-level
	/// checks of the tests that use it show.
	/// </summary>
	const string ToFuntown = "Return\n\nReturn\n\nReturn\n\nRightArrow\n30:\nReturn\n60:\n";
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	/// <summary>
	/// Every printed value of the Collected Text in order, so "0 1 0" reads as a count that rose to
	/// 1 and fell back to 0.
	/// </summary>
	static string Collected(Game game)
	{
		return string.Join(" ", Regex.Matches(game.Output, @"\] Collected: (\d+)").Select(m => m.Groups[1].Value));
	}

	[Fact]
	public void MinigunRunsOverTheRampAndShootsDownFromAHop()
	{
		// No forward fire: the atomik at x = 10 falls only to the downward shots of the hop over it.
		var game = new Game().Play(ToFuntown + "4:\n12: LeftShift\n620:\n");
		Assert.Equal("0 1 0", Collected(game));
		Assert.Contains("completed level=Funtown/Funtown01 attempts=0", game.Output);
		Assert.Contains("== scene Funtown/Funtown02", game.Output);
	}

	[Fact]
	public void GravigunFlipsOntoTheRoofAndMeetsTheHangingWall()
	{
		// A save with Lunar open and Lunar05, a Gravigun level, as its current level; started from the Lunar card.
		// Past the hanging water a flip takes it onto the roof, where the wall hanging at x = 100 kills; the rewind
		// keeps gravity flipped, and a flip back lets it finish. Without the flip key it runs through.
		Func<string, string> play = flip =>
		{
			var game = new Game();
			InProcess.WithSave(game.SaveDir, () =>
			{
				// Runs here before Play and writes into game.SaveDir, which Play hands to the host
				// program as PERSISTENT_DATA_PATH.
				GameState.Instance.UnlockEverything(Talky.AllLevels);
				GameState.Instance.SetCurrent(Talky.AllLevels.First(l => l.FullName == "Lunar/Lunar05"), false);
			});
			return game.Play("Return\n\nReturn\n\nReturn\n\nRightArrow\n30:\nRightArrow\n30:\nReturn\n60:\n"
				+ string.Format("320:\n3: {0}\n180:\n3: {0}\n600:\n", flip)).Output;
		};
		// With the flips the hanging wall kills once, giving attempts=1; without them the run ends
		// with attempts=0.
		Assert.Contains("completed level=Lunar/Lunar05 attempts=1", play("LeftShift"));
		Assert.Contains("completed level=Lunar/Lunar05 attempts=0", play(""));
	}

	[Fact]
	public void SpikeTakesTheShieldKillZoneKillsAndTheRewindReturnsTheUnbankedAtomik()
	{
		var game = new Game().Play(ToFuntown + "107: RightShift\n14: LeftShift\n147: RightShift\n14: LeftShift\n400: RightShift\n");
		// Two atomiks are picked up, the unbanked one is lost to the kill zone and taken again,
		// and the save then holds 2 coins and 1 death.
		Assert.Equal("0 1 2 1 2", Collected(game));
		Assert.Equal("2", game.Last("Total"));
		Assert.Contains("completed level=Funtown/Funtown01 attempts=1", game.Output);
		Assert.Contains("{\"CoinCount\":2,\"NightmareCoinCount\":0,\"DeathCount\":1,", game.Save("savegame.json"));
	}

	[Fact]
	public void RestartByKeyOrButtonEmptiesTheAtomiksAndBringsThemBack()
	{
		const string mobileToFuntown = "touch Began 640 360\ntouch Ended 640 360\ntouch Began 640 360\ntouch Ended 640 360\ntouch Began 640 360\ntouch Ended 640 360\ntouch Began 900 360\ntouch Ended 300 360\n30:\nReturn\n60:\n";
		// {0} is the restart: Space, or a click on RestartButton when played with --mobile; both
		// empty the count, and it refills afterwards.
		var play = "60: RightShift\n60:\n{0}\n60:\n40: RightShift\n";
		Assert.Equal("0 1 0 1", Collected(new Game().Play(ToFuntown + string.Format(play, "Space"))));
		Assert.Equal("0 1 0 1", Collected(new Game().Play(mobileToFuntown + string.Format(play, "click RestartButton"), true)));
	}

	[Fact]
	public void FinishingTheWorldsLastLevelSavesNotifiesReportsAndGoesBackToTheMenu()
	{
		var game = new Game();
		InProcess.WithSave(game.SaveDir, () =>
		{
			var levels = Talky.AllLevels.Where(l => l.WorldName == "Funtown").ToArray();
			// levels[39] and the 40 Beaten entries checked below assume Funtown has exactly 40
			// levels: 39 beaten here plus the one finished in play.
			foreach (var level in levels.Take(39)) GameState.Instance.Update(level, 0, false);
			GameState.Instance.SetCurrent(levels[39], false);
		});
		game.Play(ToFuntown + "600: RightShift\nReturn\n100:\n");
		Assert.Contains("== scene Funtown/Funtown40", game.Output);
		Assert.Equal(40, Regex.Matches(game.Save("savegame.json"), "\"Beaten\":true").Count);
		Assert.Equal("NEW MODE UNLOCKED", game.Last("NotificationTitle"));
		Assert.Contains("reported achievement ACHIEVEMENT_ID_BEAT_FUNTOWN", game.Output);
		Assert.Contains("Analytics: completed level=Funtown/Funtown40 attempts=0", game.Output);
		Assert.True(game.Output.LastIndexOf("== scene Menu") > game.Output.IndexOf("completed level=Funtown/Funtown40"));
	}

	/// <summary>
	/// Reaches Rollider's Collide, which returns the type bits of the tiles the collider overlaps
	/// and may set dir.
	/// </summary>
	class Body : Rollider
	{
		public int Bits(float x, float y, out int dir)
		{
			dir = 0;
			return Collide(new Vector3(x, y), 0, ref dir);
		}
	}

	[Fact]
	public void CollideGivesTheBitsOfFloorRampAndWaterTiles()
	{
		try
		{
			var map = new GameObject("Map").AddComponent<LevelMap>();
			// Tile values index this list, so value 3 at tiles[4] is type 4 and water, value 6, is
			// 32; tiles is row-major with width 8, so tiles[26] sits at (2, 3).
			map.palette = new TilePalette { types = new[] { 0, 1, 2, 4, 16, 8, 32 } };
			map.width = 8;
			map.height = 4;
			map.tiles = new int[32];
			map.tiles[0] = 1;       // floor at (0, 0)
			map.tiles[2] = 2;       // ramp / at (2, 0)
			map.tiles[4] = 3;       // ramp \ at (4, 0)
			map.tiles[6] = 6;       // water at (6, 0)
			map.tiles[26] = 4;      // ceiling ramps at (2, 3) and (4, 3)
			map.tiles[28] = 5;
			map.UpdateChunks();
			var body = new GameObject("Body").AddComponent<Body>();
			body.m = map;
			body.collider2D = body.gameObject.AddComponent<Collider2D>();
			// The offset is half the height, so the box's bottom sits at the given y.
			body.collider2D.size = new Vector2(0.8f, 1.5f);
			body.collider2D.offset = new Vector2(0, 0.75f);
			int dir;
			Assert.Equal(1, body.Bits(0.5f, 0.9f, out dir));
			Assert.Equal(0, body.Bits(0.5f, 1, out dir));      // resting on it is no overlap
			Assert.Equal(2, body.Bits(2.5f, 0.3f, out dir));
			Assert.Equal(0, body.Bits(2.4f, 0.9f, out dir));   // above the slope line
			Assert.Equal(4, body.Bits(4.5f, 0.3f, out dir));
			Assert.Equal(0, body.Bits(4.6f, 0.9f, out dir));
			// At y 1.8 the box top is at 3.3, inside row 3 with the ceiling ramps.
			Assert.Equal(16, body.Bits(2.5f, 1.8f, out dir));
			Assert.Equal(8, body.Bits(4.5f, 1.8f, out dir));
			Assert.Equal(0, body.Bits(6.5f, 0.5f, out dir));
			Assert.Equal(2, dir);
		}
		finally
		{
			// This test uses no InProcess, so it resets the engine itself.
			Engine.Reset();
		}
	}

	[Fact]
	public void MoveLandsOnTheFloorAndWrapsAroundALockedScreen()
	{
		using (var level = new InProcess().Level("Funtown/Funtown10"))
		{
			var p = level.P;
			Action<float, float> move = (y, vy) =>
			{
				p.transform.position = new Vector3(5, y);
				p.vel = new Vector3(17, vy);
				typeof(Player).GetMethod("Move", Any).Invoke(p, null);
			};
			move(0.2f, -30);
			// In one step x moves by 17 * DeltaTime, while the fall is stopped on the floor,
			// leaving y at 0.2 and vel.y at 0.
			Assert.Equal(new Vector3(5 + 17 * Player.DeltaTime, 0.2f), p.transform.position);
			Assert.Equal(0, p.vel.y);
			Assert.True((bool)typeof(Player).GetField("ground", Any).GetValue(p));
			move(10.3f, 0);
			// Past the screen edge y wraps by 22: 10.3 becomes -11.7, and -11.8 becomes 10.2.
			Assert.Equal(-11.7f, p.transform.position.y, 3);
			move(-11.8f, 0);
			Assert.Equal(10.2f, p.transform.position.y, 3);
		}
	}

	[Fact]
	public void ExclusiveInputGivesTheMostRecentButton()
	{
		using (var level = new InProcess().Level("Funtown/Funtown01"))
		{
			var p = level.P;
			Action<bool, bool, KeyCode[]> press = (gun, jump, keys) =>
			{
				Input.SetKeys(keys);
				p.ExclusiveInput();
				Assert.Equal((gun, jump), (p.GUN, p.JUMP));
			};
			// When both keys are held the newer one wins: LeftShift added to a held RightShift
			// gives JUMP, and in the last step RightShift pressed while LeftShift was held gives
			// GUN.
			press(true, false, new[] { KeyCode.RightShift });
			press(false, true, new[] { KeyCode.RightShift, KeyCode.LeftShift });
			press(false, true, new[] { KeyCode.RightShift, KeyCode.LeftShift });
			press(true, false, new[] { KeyCode.RightShift });
			press(false, true, new[] { KeyCode.LeftShift });
			press(true, false, new[] { KeyCode.RightShift, KeyCode.LeftShift });
		}
	}

	[Fact]
	public void RewindLeavesABankedAtomikCollected()
	{
		using (var level = new InProcess().Level("Funtown/Funtown01"))
		{
			var p = level.P;
			var first = UnityEngine.Object.FindObjectsOfType<ParticleCollision>().OrderBy(a => a.transform.position.x).First();
			level.While(() => p.CurrentPoints == 0, KeyCode.RightShift);
			level.RunTo(41);
			// By the time of this death the first atomik is banked, so the rewind leaves
			// BankedPoints at 1 and its collider off.
			p.Die(false);
			level.While(() => p.dead);
			Assert.Equal(1, p.BankedPoints);
			Assert.False(first.GetComponent<Collider2D>().enabled);
		}
	}

	[Fact]
	public void HitInBasicModeTakesTheShieldFirst()
	{
		using (var level = new InProcess().Level("Funtown/Funtown01"))
		{
			var p = level.P;
			// The first hit takes the shield and returns false, leaving one heart; once the
			// invincibility ends the second hit kills, and in Trial mode, after respawning, a
			// single hit kills.
			Assert.False(p.Hit());
			Assert.Equal((1, false), (p.Hearts, p.dead));
			level.Run(45);   // the invincibility runs out
			Assert.True(p.Hit());
			Assert.True(p.dead);
			level.While(() => p.dead);
			MenuCam.Mode = GameMode.Trial;
			Assert.True(p.Hit());
		}
	}
}
