using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// One per world: its data comes from Resources/Worlds.json by WorldName. The live one is cloned
/// from the level map's prefab and survives the world's level loads; it moves the player from
/// level to level and back to the menu when the world ends.
/// </summary>
public class Talky : MonoBehaviour
{
    public enum TalkyState { None, Leaving, Arriving, EndWorld }

    [Serializable]
    class World
    {
        public string WorldName;
        public string WorldTitle;
        public int CoinThreshold;
        public Color ActTint;
        public LevelConvo[] Levels;
    }

    [Serializable]
    class WorldList
    {
        public World[] Worlds;
    }

    public static bool CreditsOverride, OmegaOverride, blackened;
    public static float screenfade, screenwhite;
    public static int actCount = 10;
    public static int skippable = 2;
    public static string CurrentWorld;

    static World[] worlds;
    static World[] Worlds
    {
        get { return worlds ?? (worlds = JsonUtility.FromJson<WorldList>((Resources.Load("Worlds") as TextAsset).text).Worlds); }
    }

    static List<Talky> talkies;
    /// <summary>
    /// MenuCam hands over the menu's talky prefabs. Until then the list is made here from the data
    /// file, each Talky on an object under an inactive root, so like a prefab it never runs.
    /// </summary>
    public static List<Talky> Talkies
    {
        get
        {
            if (talkies == null)
            {
                var root = new GameObject("Talkies");
                root.SetActive(false);
                DontDestroyOnLoad(root);
                talkies = Worlds.Select(w =>
                {
                    var go = new GameObject(w.WorldName);
                    go.transform.SetParent(root.transform);
                    var t = go.AddComponent<Talky>();
                    t.WorldName = w.WorldName;
                    return t;
                }).ToList();
            }
            return talkies;
        }
        set { talkies = value; }
    }

    public static LevelConvo[] AllLevels { get { return Worlds.SelectMany(w => w.Levels).ToArray(); } }

    public static Dictionary<string, string> WorldTitles { get { return Worlds.ToDictionary(w => w.WorldName, w => w.WorldTitle); } }

    /// <summary>
    /// The worlds whose coin threshold the atomiks saved over all levels reach.
    /// </summary>
    public static string[] UnlockedWorlds()
    {
        int deaths = 0, atomiks = 0;
        GameState.Instance.Stats(ref deaths, ref atomiks);
        return Worlds.Where(w => w.CoinThreshold <= atomiks).Select(w => w.WorldName).ToArray();
    }

    public string WorldName;
    public TalkyState State;
    public float loadT;
    LevelConvo next;

    World Data { get { return Worlds.First(w => w.WorldName == WorldName); } }
    public string WorldTitle { get { return Data.WorldTitle; } }
    public int CoinThreshold { get { return Data.CoinThreshold; } }
    public Color ActTint { get { return Data.ActTint; } }
    public LevelConvo[] Levels { get { return Data.Levels; } }

    public LevelConvo Current { get { return Levels.FirstOrDefault(l => l.FullName == CurrentName); } }
    public string CurrentName { get { return SceneManager.GetActiveScene().name; } }

    public int IndexOf(LevelConvo level)
    {
        return Array.IndexOf(Levels, level);
    }

    /// <summary>
    /// Leaves the finished level. Trial ends the run after the 40th level; otherwise the bonus level
    /// follows when OmegaOverride is set, the credits override ends the world, else the next of the
    /// first 40 levels, and after the last the world ends.
    /// </summary>
    public void Next()
    {
        var i = IndexOf(Current);
        next = null;
        if (MenuCam.Mode == GameMode.Trial)
        {
            if (i + 1 < actCount * 4) next = Levels[i + 1];
        }
        else if (OmegaOverride)
        {
            OmegaOverride = false;
            next = Levels[actCount * 4];
        }
        else if (!CreditsOverride && i + 1 < actCount * 4)
        {
            next = Levels[i + 1];
        }
        if (next == null)
        {
            State = TalkyState.EndWorld;
            loadT = 0;
            return;
        }
        // A marathon always starts at the first level, so it leaves the saved place alone.
        if (MenuCam.Mode != GameMode.Trial) GameState.Instance.SetCurrent(next, false);
        Player.CurrentGun = next.Gun;
        State = TalkyState.Leaving;
    }

    // Fixed steps per frame, as Time.timeScale is 0 while the player is frozen or paused.
    void Update()
    {
        const float step = 1f / 60;
        if (State == TalkyState.Leaving)
        {
            // Fades out over half a second; the next level loads once the screen is gone.
            screenfade = Mathf.Min(2, screenfade + step * 4);
            if (screenfade >= 2)
            {
                SceneManager.LoadScene(next.FullName);
                State = TalkyState.Arriving;
            }
        }
        else if (State == TalkyState.Arriving)
        {
            screenfade = Mathf.Max(0, screenfade - step * 4);
            if (screenfade <= 0) State = TalkyState.None;
        }
        else if (State == TalkyState.EndWorld)
        {
            loadT += step;
            if (loadT > 1)
            {
                SceneManager.LoadScene("Menu");
                Destroy(gameObject);
            }
        }
    }
}
