/*
 * Keeps the player's saved progress: per-level coins, deaths, beaten flags and completion grade,
 * and per-world high scores, current levels and leaderboard results. All of it goes to one JSON
 * file. Instance loads that file lazily and falls back to a fresh state when it is missing or
 * unreadable. Methods that record play, such as Die, Update, SetScore and SetCurrent, write the
 * whole state to disk at once. SetScore keeps a higher score, then SetScores starts a chain that
 * fetches global and friend leaderboards for three worlds, one world at a time through nested
 * callbacks, and ends by saving and raising NewScores.
 */
using I2.Loc;
using Steamworks;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Declaration order gives Full 0, Some 1 and Shield 2, and Update depends on a lower value meaning
/// a better grade.
/// </summary>
public enum Completion { Full, Some, Shield}

[Serializable]
public class GameState
{

	private static GameState instance;
    public static bool Global;
    /// <summary>
    /// Set to true only when the leaderboard chain runs out of worlds; nothing in this class sets
    /// it back.
    /// </summary>
    public static bool NewScores;

    /// <summary>
    /// Worlds still waiting for a leaderboard fetch; each GameCenterQueued call takes one from the
    /// front.
    /// </summary>
    private Queue<string> worldsToScore;
    private string loadingWorld;

	public GameState()
	{
		// Through Init, a new state starts with an entry for every level in Talky.Talkies, so the
		// level lookups below find their keys.
		Init();
	}
	
	[SerializeField]
	public bool Unlocked;

	[SerializeField]
	private WorldDictionary Worlds = new WorldDictionary();

	[SerializeField]
	private LevelDictionary Levels = new LevelDictionary();
    
	private void Init()
	{
		// Levels is never cleared, so entries whose names are not in Talky.Talkies stay in place
		// while every listed level gets a fresh LevelState.
		var levels = Talky.Talkies.SelectMany(t => t.Levels);
		foreach (var level in levels)
		{
			Levels[level.FullName] = new LevelState();
		}
		Worlds.Clear();
		Unlocked = false;
	}

    /// <summary>
    /// Returns the stored global or friend list for the world. If the world or that list is absent,
    /// it returns a new empty list. The parameter hides the static Global field.
    /// </summary>
    public List<Score> GetScores(string world, bool Global = true)
    {
        if (Worlds.ContainsKey(world))
        {
            if (Global && Worlds[world].GlobalScores != null)
            {
                return Worlds[world].GlobalScores;
            }
            else if (!Global && Worlds[world].FriendScores != null)
            {
                return Worlds[world].FriendScores;
            }
        }
        return new List<Score>();
    }

    public void SetScores()
    {
        // The queue is refilled on every call, but the chain starts only for an authenticated
        // user; otherwise the worlds wait until GameCenterQueued is called.
        worldsToScore = new Queue<string>(new[] { "Funtown", "Lunar", "Lava"});
        if (Social.localUser.authenticated)
        {
            GameCenterQueued();
        }
    }

    /// <summary>
    /// Each call handles one queued world in several steps: it loads the global top 10, then those
    /// users' names, then the friends top 5 and their names. Only after that does it call itself
    /// for the next world, so the worlds are fetched strictly one after another.
    /// </summary>
    public void GameCenterQueued()
    {
        if (worldsToScore != null && worldsToScore.Any())
        {
            loadingWorld = worldsToScore.Dequeue();
            if(!Worlds.ContainsKey(loadingWorld)) {
                Worlds[loadingWorld] = new WorldState();
            }
            // Captured in a local because loadingWorld changes on the next dequeue, before these
            // callbacks run.
            var w = loadingWorld;
            ILeaderboard board = Social.CreateLeaderboard();
            board.id = Player.GoogleBoards[w];
            Debug.LogError("Loading " + board.id);
            board.userScope = UserScope.Global;
            Range range = default(Range);
            range.count = 10;
            range.from = 1;
            board.range = range;
            board.timeScope = TimeScope.AllTime;
            board.LoadScores((bool loaded) =>
            {
                if (!Worlds.ContainsKey(w))
                {
                    Worlds[w] = new WorldState();
                }
                Debug.LogError(loaded + ": LOADED " + board.scores.Length + " in " + board.id + " (" + w + ")");
                var ids = board.scores.Select(score => score.userID).ToArray();
                // With no global scores the friends fetch is skipped and the chain moves on.
                if (board.scores.Length > 0)
                {
                    Social.LoadUsers(ids, (users) =>
                    {
                        // The server's values replace the stored HighScore and Rank, even if the
                        // local HighScore was higher.
                        Worlds[w].HighScore = (int)board.localUserScore.value;
                        Worlds[w].Rank = board.localUserScore.rank;
                        Debug.LogError("Loaded Users for " + board.id + " (" + w + ")");
                        Worlds[w].GlobalScores = board.scores.Take(10).Select((score, i) =>
                        {
                            bool isplayer = score.userID == Social.localUser.id;
                            // HasRank is only ever set to true here, when the player appears in
                            // the global top 10.
                            if (isplayer) { Worlds[w].HasRank = true; Worlds[w].Rank = score.rank; }
                            return new Score() { Rank = score.rank, Name = users[i].userName, Value = (int)score.value, IsPlayer = isplayer };
                            }).ToList();
                        // The lambdas capture the variable board itself, so this new leaderboard
                        // is the one the friends callback below reads.
                        board = Social.CreateLeaderboard();
                        board.id = Player.GoogleBoards[w];
                        Debug.LogError("Loading friends" + board.id);
                        // Range is a struct, so the local copy is reused for the friends query,
                        // with count now 5.
                        range.count = 5;
                        range.from = 1;
                        board.range = range;
                        board.timeScope = TimeScope.AllTime;
                        board.userScope = UserScope.FriendsOnly;
                        board.LoadScores((loadedf) =>
                        {
                            Debug.LogError(loaded + ": LOADED FRIENDS " + board.scores.Length + " in " + board.id + " (" + w + ")");
                            if (board.scores.Length > 0)
                            {
                                ids = board.scores.Select(score => score.userID).ToArray();
                                Social.LoadUsers(ids, (friends) =>
                                {
                                    Debug.LogError("Loaded Users friends for " + board.id + " (" + w + ")");
                                    Worlds[w].FriendScores = board.scores.Select((score, i) =>
                                    {
                                        bool isplayer = score.userID == Social.localUser.id;
                                        if (isplayer) { Worlds[w].FriendsRank = score.rank; }
                                        return new Score() { Rank = score.rank, Name = friends[i].userName, Value = (int)score.value, IsPlayer = isplayer };
                                    }).ToList();
                                    GameCenterQueued();
                                });
                            }
                            else
                            {
                                GameCenterQueued();
                            }
                        });
                    });
                }
                else
                {
                    GameCenterQueued();
                }
            });
        }
        else
        {
            // Reached when the queue is empty, so the results are saved once, after every world is
            // done.
            Save();
            NewScores = true;
        }
    }

    public void SetupCallbacks()
    {
    }

    /// <summary>
    /// Creates the instance on first access: it tries the save file first, and a fresh state is
    /// built only when Load returns null.
    /// </summary>
    public static GameState Instance
    {
        get
        {
			if (instance == null)
			{
				instance = Load();
			}
			if (instance == null)
			{
				instance = new GameState();
                instance.SetupCallbacks();
            }
			return instance;
		}
    }
	
	/// <summary>
	/// Files are written under Unity's persistent data folder, as persistentDataPath +
	/// "/savegame.json".
	/// </summary>
	private static string Path { get { return Application.persistentDataPath + "/" + SteamPath; } }
	
	private static string SteamPath = "savegame.json";

    private static string key = "<score-hash-salt>";

    /// <summary>
    /// Runs after a load. It caps saved coin counts at the level's current totals, so a save
    /// holding 12 coins for a 10-coin level drops to 10. Levels missing from the save get new
    /// entries.
    /// </summary>
    public void Sanitize()
	{
		var levels = Talky.Talkies.SelectMany(t => t.Levels);
		foreach (var level in levels)
		{
			if (Levels.ContainsKey(level.FullName)) {
				Levels[level.FullName].CoinCount = Mathf.Min(Levels[level.FullName].CoinCount, level.TotalCoins);
				Levels[level.FullName].NightmareCoinCount = Mathf.Min(Levels[level.FullName].NightmareCoinCount, level.NightmareCoins);
			} else {
				Levels[level.FullName] = new LevelState();
			}
		}
	}
	
	private static GameState Load()
	{
		if (!System.IO.File.Exists(Path))
		{
			return null;
		}
		GameState state;
		try
		{
			// Read and written as UTF-16 (Encoding.Unicode); Save must use the same encoding or
			// this parse fails.
			state = JsonUtility.FromJson<GameState>(System.IO.File.ReadAllText(Path, System.Text.Encoding.Unicode));
		}
		catch (ArgumentException)
		{
			// Not valid JSON: Instance falls back to a fresh state.
			return null;
		}
		if (state != null) {
			state.Sanitize();
		}
		return state;
	}
	private void Save()
	{
		Debug.Log("Saving at " + Path);
		System.IO.File.WriteAllText(Path, JsonUtility.ToJson(this), System.Text.Encoding.Unicode);
	}

	/// <summary>
	/// Resets levels and worlds, wipes all PlayerPrefs and MenuCam's current world and new unlock,
	/// then writes the empty state over the save file.
	/// </summary>
	public void Clear()
	{
		Init();
		PlayerPrefs.DeleteAll();
		MenuCam.CurrentWorld = null;
		MenuCam.NewUnlock = null;
		Save();
	}

	public bool Die (LevelConvo convo)
	{
		// Every death saves at once. The return becomes true from the 100th death on: if 99 were
		// stored, the count becomes 100 and the method returns true.
		Levels[convo.FullName].DeathCount++;
		Save();
		return Levels[convo.FullName].DeathCount >= 100;
	}

	/// <summary>
	/// Totals deaths and normal-mode coins over every stored level; nightmare coins are not
	/// counted.
	/// </summary>
	public void Stats(ref int deaths, ref int atomiks)
	{
		deaths = 0;
		atomiks = 0;
		foreach (LevelState level in Levels.Values)
		{
			deaths += level.DeathCount;
			atomiks += level.CoinCount;
		}
	}

	/// <summary>
	/// Coins only ever rise. Completion takes the new result on the first clear, then keeps the
	/// best so far, so a Shield run never downgrades an earlier Full. A Nightmare run records only
	/// its own coins and beaten flag.
	/// </summary>
	public void Update (LevelConvo convo, int count, bool lostShield, bool Nightmare = false)
	{
		if (Nightmare)
		{
			// The nightmare path raises only the nightmare coin count and flag; Completion and
			// Beaten stay as they were.
			Levels[convo.FullName].NightmareCoinCount = Mathf.Max(CoinCount(convo, Nightmare), count);
			Levels[convo.FullName].NightmareBeaten = true;
			Save();
			return;
		}
		Levels[convo.FullName].CoinCount = Mathf.Max(CoinCount(convo, Nightmare), count);
		// Losing the shield outranks coins. For example, 10 of 10 coins with the shield lost
		// grades Shield, and 10 of 10 without losing it grades Full.
		var score = lostShield ? Completion.Shield : (count >= convo.TotalCoins ? Completion.Full : Completion.Some);
		if (!Levels[convo.FullName].Beaten)
		{
			Levels[convo.FullName].Completion = score;
		} else
		{
			// Min keeps the better grade. An earlier Some (1) followed by Full (0) becomes Full,
			// and an earlier Full followed by Shield (2) stays Full.
			Levels[convo.FullName].Completion = (Completion)Mathf.Min((int)Levels[convo.FullName].Completion, (int)score);
		}
		Levels[convo.FullName].Beaten = true;
		Save();
	}

	public void UnlockEverything(LevelConvo[] levels)
	{
		Unlocked = true;
		// The three named levels are left untouched. The others get full coins and Beaten, but
		// their Completion grade is not changed.
		foreach (var item in levels.Where(l => l.FullName != "Funtown/Omegalith" && l.FullName != "Lunar/OmegaBase" && l.FullName != "Lava/Omegaton"))
		{
			Levels[item.FullName].CoinCount = item.TotalCoins;
			Levels[item.FullName].Beaten = true;
		}
		Save();
	}

	private static string Hash(int score)
	{
		SHA256 sha = SHA256.Create();
		// Hashes the score, key and Steam account ID joined as one string, encoded as UTF-16 with
		// SHA-256, and returns it as Base64. For a score of 500 the input begins with "500".
		return Convert.ToBase64String(sha.ComputeHash((new UnicodeEncoding()).GetBytes(score + GameState.key + SteamUser.GetSteamID().GetAccountID().m_AccountID)));
	}

	public void SetScore (string world, int score)
	{
		if (!Worlds.ContainsKey(world))
		{
			Worlds[world] = new WorldState();
		}
		// A score equal to or below the stored one changes nothing, but the state is still saved
		// and the leaderboards are refreshed.
		if (score > Worlds[world].HighScore)
		{
			Worlds[world].HighScore = score;
			Worlds[world].Session = Hash(score);
		}
		Save();
		SetScores();
	}

    /// <summary>
    /// Like the three getters after it, this adds an empty WorldState for an unknown world but does
    /// not save it.
    /// </summary>
    public int GetScore(string world)
    {
        if (!Worlds.ContainsKey(world))
        {
            Worlds[world] = new WorldState();
        }
        return Worlds[world].HighScore;
    }

    public int GetRank(string world)
    {
        if (!Worlds.ContainsKey(world))
        {
            Worlds[world] = new WorldState();
        }
        return Worlds[world].Rank;
    }

    public bool HasRank(string world)
    {
        if (!Worlds.ContainsKey(world))
        {
            Worlds[world] = new WorldState();
        }
        return Worlds[world].HasRank;
    }

    public int FriendRank(string world)
    {
        if (!Worlds.ContainsKey(world))
        {
            Worlds[world] = new WorldState();
        }
        return Worlds[world].FriendsRank;
    }

    /// <summary>
    /// Normal and nightmare modes remember their current level separately within the level's world.
    /// </summary>
    public void SetCurrent(LevelConvo convo, bool nightmare)
	{
		if (!Worlds.ContainsKey(convo.WorldName))
		{
			Worlds[convo.WorldName] = new WorldState();
		}
		if (nightmare)
		{
			Worlds[convo.WorldName].CurrentNightmareLevel = convo.FullName;
		} else
		{
			Worlds[convo.WorldName].CurrentLevel = convo.FullName;
		}
		Save();
	}

	public string GetCurrent(string world, bool nightmare = false)
	{
		if (Worlds.ContainsKey(world))
		{
			return nightmare ? Worlds[world].CurrentNightmareLevel : Worlds[world].CurrentLevel;
		}
		// Unlike the getters above, an unknown world adds no entry and gives null.
		return null;
	}

	public bool Beaten (LevelConvo convo, bool Nightmare = false)
	{
		return Nightmare ? Levels[convo.FullName].NightmareBeaten : Levels[convo.FullName].Beaten;
	}

	public Completion CompletionLevel (LevelConvo convo)
	{
		return Levels[convo.FullName].Completion;
	}

	public bool Beaten (string fullname)
	{
		return Levels[fullname].Beaten;
	}

	public int CoinCount (LevelConvo convo, bool Nightmare = false)
	{
		return Nightmare ? Levels[convo.FullName].NightmareCoinCount : Levels[convo.FullName].CoinCount;
	}

	public int DeathCount (LevelConvo convo)
	{
		return Levels[convo.FullName].DeathCount;
	}

	/// <summary>
	/// The only level lookup here that guards against a missing name, returning 0 in that case.
	/// </summary>
	public int CoinCount(string fullname)
	{
		if (Levels.ContainsKey(fullname))
		{
			return Levels[fullname].CoinCount;
		} else
		{
			return 0;
		}
	}

}
