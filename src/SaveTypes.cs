/*
 * Score rows fill a world's global and friend lists, WorldState holds the per-world marathon and
 * progress record, and LevelState holds the per-level counts; the two dictionary subclasses give
 * the generic dictionary a concrete, non-generic type for saving.
 */
using System;
using System.Collections.Generic;

// The pieces of GameState's save file; JsonUtility keeps their public fields.

[Serializable]
public class Score
{
    public int Rank;
    public string Name;
    public int Value;
    public bool IsPlayer;
}

[Serializable]
public class WorldState
{
    public int HighScore;
    public int Rank;
    /// <summary>
    /// HasRank tells whether Rank holds a real value, since an int field has no null.
    /// </summary>
    public bool HasRank;
    public int FriendsRank;
    public List<Score> GlobalScores;
    public List<Score> FriendScores;
    public string Session;
    public string CurrentLevel;
    public string CurrentNightmareLevel;
}

[Serializable]
public class LevelState
{
    public int CoinCount;
    public int NightmareCoinCount;
    public int DeathCount;
    public bool Beaten;
    public bool NightmareBeaten;
    public Completion Completion;
}

[Serializable]
public class WorldDictionary : SerializableDictionary<string, WorldState> { }

[Serializable]
public class LevelDictionary : SerializableDictionary<string, LevelState> { }
