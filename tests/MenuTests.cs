using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The menu through the host program: cards, starting a world, modes, sign-in, boards, the marathon.</summary>
public class MenuTests
{
	const string ToTitle = "Return\n\nReturn\n\nReturn\n\n";
	const string ToFuntown = ToTitle + "RightArrow\n30:\n";
	const string TapsToTitle = "touch Began 600 300\ntouch Ended 600 300\n\ntouch Began 600 300\ntouch Ended 600 300\n\ntouch Began 600 300\ntouch Ended 600 300\n10:\n";
	const string SwipeLeft = "touch Began 900 300\ntouch Ended 600 300\n30:\n";
	const string Board = "{\"Users\":{\"ace\":\"Ace\",\"rival\":\"Rival\"},\"Boards\":{\"LEADERBOARD_ID_FUNTOWN\":{\"ace\":9000,\"rival\":5000,\"local-player\":1200}},\"Achievements\":[\"ACHIEVEMENT_ID_X\"]}";

	static string[] Shown(Game game, string name)
	{
		return game.Output.Split('\n').Where(l => l.Contains("] " + name + ": ")).Select(l => l.Substring(l.IndexOf(": ") + 2).TrimEnd('\r')).ToArray();
	}

	/// <summary>A game whose save has every level beaten, written through GameState itself; prefs and social.json as given.</summary>
	static Game Beaten(string prefs = null, string social = null)
	{
		var game = new Game();
		InProcess.WithSave(game.SaveDir, () => GameState.Instance.UnlockEverything(Talky.AllLevels));
		if (prefs != null) File.WriteAllText(Path.Combine(game.SaveDir, "prefs.json"), prefs);
		if (social != null) File.WriteAllText(Path.Combine(game.SaveDir, "social.json"), social);
		return game;
	}

	[Fact]
	public void MenuBrowsesTheCards()
	{
		// Arrows: title card, Funtown (UP does nothing yet), locked Lunar (SELECT loads nothing), Lava, credits;
		// BACK to the title card; BACK there quits.
		var game = new Game().Play(ToFuntown + "UpArrow\n\nRightArrow\n\nReturn\n60:\nRightArrow\n\nRightArrow\n\nEscape\n\nEscape\n\nRightArrow\n\n");
		Assert.Equal(new[] { "QUIT", "FUNTOWN", "LUNAR", "LAVA", "", "QUIT" }, Shown(game, "Top"));
		Assert.Equal(new[] { "START", "ATOMIKS 0/140", "60 MORE ATOMIKS NEEDED", "150 MORE ATOMIKS NEEDED", "", "START" }, Shown(game, "Bottom"));
		Assert.DoesNotContain("== scene Lunar", game.Output);

		// Swipes: left to the next card, right to the one before; a slow one does nothing; BACK to the title card.
		var mobile = new Game().Play(TapsToTitle + SwipeLeft + SwipeLeft + "touch Began 600 300\ntouch Ended 900 300\n30:\ntouch Began 900 300\n40:\ntouch Ended 600 300\n30:\nEscape\n\n", true);
		Assert.Equal(new[] { "FUNTOWN", "LUNAR", "FUNTOWN", "" }, Shown(mobile, "Top"));
	}

	[Fact]
	public void CreditsRollOnTheLastCard()
	{
		using (new InProcess())
		{
			var host = new Host();
			foreach (var line in (ToTitle + "RightArrow\n\nRightArrow\n\nRightArrow\n\nRightArrow\n600:").Split('\n')) host.Run(line);
			var credits = UnityEngine.Object.FindObjectOfType<MenuCam>().Credits;
			Assert.True(credits.color.a > 0.99f);
			// 10 s on the card: 1 s at the top, then 9 of the 40 s roll.
			Assert.InRange(credits.rectTransform.anchorMin.y, 0.2f, 0.25f);
		}
	}

	[Fact]
	public void WorldStartsAtTheSavedLevel()
	{
		var game = new Game().Play(ToFuntown + "Return\n60:\n700: RightShift\n");
		Assert.Contains("== scene Funtown/Funtown01", game.Output);
		Assert.Contains("\"CurrentLevel\":\"Funtown/Funtown02\"", game.Save("savegame.json"));

		// The next run reads the save back: its atomiks on the card, and a tap on the card resumes the world.
		game.Play(TapsToTitle + SwipeLeft + "touch Began 640 300\ntouch Ended 640 300\n60:\n", true);
		Assert.Contains("] Bottom: ATOMIKS 2/140", game.Output);
		Assert.Contains("== scene Funtown/Funtown02", game.Output);
		Assert.DoesNotContain("== scene Funtown/Funtown01", game.Output);
	}

	[Fact]
	public void TrialOpensOnABeatenWorldAndNeedsSignIn()
	{
		var game = Beaten("{\"DeclinedLogin\":\"True\"}").Play(ToFuntown + "UpArrow\n30:\nDownArrow\n30:\nDownArrow\n30:\nReturn\n30:\nReturn\n60:\n");
		Assert.Equal(new[] { "ATOMIKS 140/140", "MARATHON HIGH SCORE 0", "ATOMIKS 140/140", "MARATHON HIGH SCORE 0",
			"MARATHON HIGH SCORE 0  / PRESS <color=#7DFFA8FF>TAB</color> FOR LEADERBOARDS", "LOADING..." }, Shown(game, "Bottom").Skip(1));
		Assert.Contains("\"DeclinedLogin\": \"False\"", game.Save("prefs.json"));
		Assert.Contains("== scene Funtown/Funtown01", game.Output);
	}

	[Fact]
	public void SignInWindowShowsAchievementsBoardsAndSignsOut()
	{
		var game = Beaten(null, Board).Play(ToFuntown + "click GPG\n\nclick Achievements\n\nclick GPG\n\nclick Leaderboards\n\nclick GPG\n\nclick Dismiss\n\nclick SignOut\n\nclick GPG\n\nclick SignOut\n\n");
		Assert.Contains("Achievements: ACHIEVEMENT_ID_X", game.Output);
		Assert.Contains("Leaderboard LEADERBOARD_ID_FUNTOWN: 1. Ace 9000, 2. Rival 5000, 3. You 1200", game.Output);
		Assert.Contains("no button or toggle named SignOut", game.Output);
		Assert.Contains("\"DeclinedLogin\": \"True\"", game.Save("prefs.json"));
	}

	[Fact]
	public void BoardShowsTopAndFriendsInTrial()
	{
		// Pressed in Basic mode first: no board; then in Trial.
		var game = Beaten(null, Board).Play(TapsToTitle + SwipeLeft + "press Board\n10:\nrelease Board\n\ntouch Began 640 500\ntouch Ended 640 200\n30:\npress Board\n10:\n", true);
		Assert.True(game.Output.IndexOf("] GlobalNames: ") > game.Output.IndexOf("] Bottom: MARATHON HIGH SCORE 1,200 | RANK #3 | FRIENDS #3"));
		Assert.Equal("TOP 3 WORLDWIDE", game.Last("GlobalTitle"));
		Assert.Equal("1. Ace / 2. Rival / <color=#7DFFA8FF>3. You</color>", game.Last("GlobalNames"));
		Assert.Equal("9,000 / 5,000 / <color=#7DFFA8FF>1,200</color>", game.Last("GlobalScores"));
		Assert.Equal("TOP 3 FRIENDS", game.Last("FriendsTitle"));
	}

	[Fact]
	public void MarathonScoresEachLevelAndReportsTheHighScore()
	{
		// Holding the shot key, let go for one frame now and then: any key closes the score box after a level.
		// An earlier best of 15,000 is on the board behind a rival's 30,000.
		var game = Beaten(null, "{\"Boards\":{\"LEADERBOARD_ID_FUNTOWN\":{\"rival\":30000,\"local-player\":15000}}}").Play(ToFuntown + "UpArrow\n30:\nReturn\n60:\n" + string.Concat(Enumerable.Repeat("50: RightShift\n\n", 600)));
		Assert.Equal("LEVEL SCORE <color=#7DFFA8FF>400</color>", Shown(game, "LevelScore").First());
		Assert.Equal("TOTAL SCORE <color=#7DFFA8FF>1,400</color>", Shown(game, "TotalScore").Skip(1).First());
		Assert.Equal("NEW HIGH SCORE!", game.Last("TrialBoxTitle"));
		Assert.Equal("HIGH SCORE <color=#7DFFA8FF>28,000</color>", game.Last("TotalScore"));
		Assert.Contains("\"HighScore\":28000", game.Save("savegame.json"));
		Assert.Contains("\"local-player\": 28000", game.Save("social.json"));
		Assert.Contains("== scene Menu", game.Output.Substring(game.Output.IndexOf("NEW HIGH SCORE!")));
	}
}
