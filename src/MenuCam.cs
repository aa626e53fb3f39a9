/*
 * Runs a main-menu scene in which the camera glides between the LevelMarker entries in Worlds:
 * leading logo entries below LogoCount, then one entry per world, then a final credits entry.
 * Start reads GameState to total coins, deaths and per-world unlock flags, and wires the Google
 * Play sign-in window buttons. Each Update reads touch gestures or Runput input to move index,
 * cycle Mode or begin an async scene load, then eases angle toward index and drives camera motion,
 * palette, shader globals, arrows, widget sprites and captions from it. Once load is set, input
 * stops and Update plays a zoom and white fade before letting the new scene activate. Static
 * fields such as Mode, CurrentWorld, NewUnlock, Playing and FinishedWorlds keep their values
 * across scene loads.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Analytics;

public class MenuCam : MonoBehaviour
{
    /// <summary>
    /// Results of Gestures(). A swipe toward positive x yields Left, which Update treats like the
    /// left input and uses to decrement index; None also covers frames with no finished touch.
    /// </summary>
    public enum Gesture
    {
        Left, Right, Up, Down, Anywhere, None
    }
    /// <summary>
    /// Set in Start when the localization language code is "ar"; when true, every caption and
    /// scoreboard string is passed through ArabicFixer.Fix after it is built.
    /// </summary>
    private bool ar;

    /// <summary>
    /// When true, Update never starts the menu music.
    /// </summary>
    public static bool TrailerMode = false;
    /// <summary>
    /// Chosen with up/down in Update through a modulo wrap, then cast to int to pick a sprite from
    /// options, so its values must stay within that array's three entries.
    /// </summary>
    static public GameMode Mode;
    /// <summary>
    /// Lets a world be selected below its coin threshold; the demo and Trial sign-in checks still
    /// apply.
    /// </summary>
    static public bool UnlockEverything = false;
    /// <summary>
    /// Set true in Start; Update offers the second mode only while this and the entry's
    /// TrialUnlocked flag are both true.
    /// </summary>
    static public bool Leaderboards = false;

    /// <summary>
    /// Opens the Google Play window; outside the editor an unsigned player is asked to sign in
    /// first, and the window opens only if that succeeds. Update hides it on logo entries.
    /// </summary>
    public Button GPG;

    GameObject talkyPrefab;

    /// <summary>
    /// Update sets the alpha and _Damage of both arrows every frame through a
    /// MaterialPropertyBlock.
    /// </summary>
    public SpriteRenderer RightArrow;
    public SpriteRenderer LeftArrow;

    public AudioSource music;
    public AudioSource whoosh, loadstart, loadend, locked, nav;
    public UnityEngine.Audio.AudioMixer mixer;
    public Text top, bottom;

    public AnimationCurve pulse;

    /// <summary>
    /// Lock marks a world below its coin threshold, Play is shown when only one mode exists, and
    /// PlayChange, Trial and Nightmare fill options in that order, indexed by Mode.
    /// </summary>
    public Sprite Play, Lock, PlayChange, Trial, Nightmare;

    public static int DemoLevels = 17;

    public Image Credits;

    public GameObject SwipeHand;

    /// <summary>
    /// Indexed by position in Worlds. Start overwrites the entries for world indices; the literal
    /// values remain for any entry it skips. TrialUnlocked[index] decides whether up/down can
    /// change mode.
    /// </summary>
    bool[] NitemareUnlocked, TrialUnlocked;

    public Image Leaderboard;

    public static bool Demo = false;

    /// <summary>
    /// Number of leading Worlds entries before the first world; index LogoCount - 1 is the
    /// quit/start entry, LogoCount up to Worlds.Count - 2 are worlds, and the last entry is the
    /// credits.
    /// </summary>
    public int LogoCount;

    /// <summary>
    /// Target entry in Worlds; angle follows it smoothly and most visuals read angle rather than
    /// index.
    /// </summary>
    int index;
    int totalCoins, collectedCoins;
    /// <summary>
    /// Per-world tallies indexed by position in Worlds, filled in Start and shown in the Scavenger
    /// caption.
    /// </summary>
    int[] worldTotal, worldCollected, nitemareTotal, nitemareCollected;
    int totalNitemare, collectedNitemare;
    /// <summary>
    /// Rest positions of the world widgets, captured once so the per-frame bob is added to a fixed
    /// base instead of accumulating.
    /// </summary>
    Vector3[] wpos;
    /// <summary>
    /// Entry that Update jumps to when the menu reopens with Playing set; Start moves it to the
    /// world matching CurrentWorld or NewUnlock.
    /// </summary>
    int latest;
    /// <summary>
    /// Coin fraction plus 0.01 for each finished world, shown floored as a percentage on the quit
    /// entry.
    /// </summary>
    float percent;
    /// <summary>
    /// Grows after index leaves 0; it brightens the palette from black and times the fade-out of
    /// the first two warnings.
    /// </summary>
    float fadein;

    /// <summary>
    /// Sets up sign-in and the Google Play buttons, captures the camera's base pose, and walks
    /// every world's levels to build the coin, death and unlock tallies that Update reads.
    /// </summary>
    void Start()
    {
        Debug.Log("Device Model: " + SystemInfo.deviceModel);
        // The iPhone X check relies on the "iPhone10" model substring tested by the iPhoneX
        // property.
        if (iPhoneX)
        {
            Screen.orientation = ScreenOrientation.LandscapeRight;
        }
        GPGWindow.gameObject.SetActive(false);
        // The callback stores the inverse of success under DeclinedLoginKey, so a refused prompt
        // here also stops the automatic prompt on later launches.
        GPG.onClick.AddListener(() =>
        {
            if (!Social.localUser.authenticated && !Application.isEditor)
            {
                Social.localUser.Authenticate(b =>
                {
                    PlayerPrefs.SetString(DeclinedLoginKey, (!b).ToString());
                    GameState.Instance.SetScores();
                    if (b)
                    {
                        GPGWindow.gameObject.SetActive(true);
                    }
                });
            }
            else
            {
                GPGWindow.gameObject.SetActive(true);
            }
        });

        // Each window button closes the window after its action; sign-out also stores "True" so
        // the next Start skips the automatic sign-in prompt.
        PlayAchievementsButton.onClick.AddListener(() =>
        {
            GooglePlayGames.PlayGamesPlatform.Instance.ShowAchievementsUI();
            GPGWindow.gameObject.SetActive(false);
        });
        PlayLeaderboardsButton.onClick.AddListener(() =>
        {
            GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI();
            GPGWindow.gameObject.SetActive(false);
        });
        PlaySignoutButton.onClick.AddListener(() =>
        {
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
            GPGWindow.gameObject.SetActive(false);
            PlayerPrefs.SetString(DeclinedLoginKey, true.ToString());
        });
        GiantDismissButton.onClick.AddListener(() =>
        {
            GPGWindow.gameObject.SetActive(false);
        });

        Leaderboards = true;

        SwipeHand.SetActive(Mobile);

        // Talky.Talkies gets the talky data of the three entries right after the logo entries.
        Talky.Talkies = Worlds.Skip(LogoCount).Take(3).Select(m => m.talky).ToList();

        Settings.Apply();
        Settings.Init();

        // warnings[2] is the demo splash and shows only in Demo; when the menu reopens after play,
        // all warnings are turned off at once.
        warnings[2].enabled = Demo;
        if (Playing)
        {
            foreach (var w in warnings)
            {
                w.enabled = false;
            }
        }
        ar = I2.Loc.LocalizationManager.CurrentLanguageCode == "ar";


        Debug.Log(I2.Loc.LocalizationManager.FindAsset(I2.Loc.ScriptLocalization.Images.Widget));
        // The widget and act-card textures come from localized assets, so each language can supply
        // its own artwork.
        Widget.SetTexture("_Indexed", I2.Loc.LocalizationManager.FindAsset(I2.Loc.ScriptLocalization.Images.Widget) as Texture);
        Section.SetTexture("_Workaround", I2.Loc.LocalizationManager.FindAsset(I2.Loc.ScriptLocalization.Images.ActCard) as Texture);
        // Activating the Play Games platform makes the Social API calls below go through Google
        // Play Games.
        GooglePlayGames.PlayGamesPlatform.Activate();

        // A stored "True" under DeclinedLoginKey means the player declined sign-in earlier, so the
        // automatic prompt is skipped. The callback stores the inverse of success, so a failed
        // sign-in suppresses later prompts.
        if (Social.localUser.authenticated || PlayerPrefs.GetString(DeclinedLoginKey) == true.ToString())
        {
            // GameCenter is set only on this path, where sign-in is already done or was declined.
            GameCenter = true;
            GameState.Instance.SetScores();
        }
        else
        {
            Social.localUser.Authenticate(b =>
            {
                PlayerPrefs.SetString(DeclinedLoginKey, (!b).ToString());
                GameState.Instance.SetScores();
            });
        }
        // Defaults to the first world when no world name matches CurrentWorld or NewUnlock.
        latest = LogoCount;
        SunSize = Sun.localScale;
        // Removing before adding keeps a single PadUsed handler when this scene loads again.
        InControl.InputManager.OnActiveDeviceChanged -= Player.PadUsed;
        InControl.InputManager.OnActiveDeviceChanged += Player.PadUsed;
        BasicLevelSelect.Continuing = false;
        Time.timeScale = 1;
        if (!Debug.isDebugBuild)
        {
            Cursor.visible = false;
        }
        // Entries without a Widget get Vector3.zero so the array stays aligned with Worlds.
        wpos = Worlds.Select(w => w.Widget != null ? w.Widget.transform.position : Vector3.zero).ToArray();
        // rot, pos and fov are the bases that the per-frame pulse, wobble and zoom offsets are
        // applied to.
        rot = transform.localRotation;
        transform.position = Worlds[0].transform.position;
        pos = transform.position;
        fov = GetComponent<Camera>().fieldOfView;

        worldTotal = new int[Worlds.Count];
        worldCollected = new int[Worlds.Count];
        nitemareTotal = new int[Worlds.Count];
        nitemareCollected = new int[Worlds.Count];
        NitemareUnlocked = new[] { false, false, false, false, true, true, true, true, true };
        TrialUnlocked = new[] { false, false, false, false, true, true, true, true, true, true };
        options = new[] { PlayChange, Trial, Nightmare };

        // Runs over world entries only, skipping the logo entries and the final credits entry.
        for (int i = LogoCount; i < Worlds.Count - 1; i++)
        {
            var world = Worlds[i];
            // If several worlds match, latest ends on the last of them.
            if (world.talky.WorldName == CurrentWorld || world.talky.WorldName == NewUnlock)
            {
                latest = i;
            }
            var finishScav = true;
            var finishTrial = true;
            for (int j = 0; j < world.talky.Levels.Length; j++)
            {
                var level = world.talky.Levels[j];
                TotalDeaths += GameState.Instance.DeathCount(level);

                // Only the first 40 levels add to totals and to finishScav, while collected coins
                // count every level; a 45-level world takes totals from 40 levels and collected
                // counts from 45.
                if (j < 40)
                {
                    worldTotal[i] += level.TotalCoins;
                    nitemareTotal[i] += level.NightmareCoins;
                    finishScav &= GameState.Instance.Beaten(level);
                    totalCoins += level.TotalCoins;
                    totalNitemare += level.NightmareCoins;
                }

                // A world counts as finished only if every level, beyond 40 included, has all
                // coins and a Full completion.
                finishTrial &= GameState.Instance.CoinCount(level) >= level.TotalCoins && GameState.Instance.CompletionLevel(level) == Completion.Full;
                worldCollected[i] += GameState.Instance.CoinCount(level);
                nitemareCollected[i] += GameState.Instance.CoinCount(level, true);
                collectedCoins += GameState.Instance.CoinCount(level);
                collectedNitemare += GameState.Instance.CoinCount(level, true);
            }
            // FinishedWorlds holds three slots, one for each world counted from LogoCount.
            FinishedWorlds[i - LogoCount] = finishTrial;
            // Trial unlocks once the first 40 levels are beaten; the Nitemare flag needs the
            // full-completion test above.
            TrialUnlocked[i] = finishScav;
            NitemareUnlocked[i] = finishTrial;
        }
        // For example, 150 of 300 coins with one finished world gives 0.5 + 0.01 = 0.51, shown as
        // 51 on the quit entry.
        percent = collectedCoins / (float)totalCoins + FinishedWorlds.Where(i => i).Count() * .01f;
        Talky.UnlockedWorlds();
    }

    public List<LevelMarker> Worlds = new List<LevelMarker>();

    public static bool iPhoneX
    {
        get
        {
            // True only on the iOS player when the device model string contains "iPhone10".
            return Application.platform == RuntimePlatform.IPhonePlayer && SystemInfo.deviceModel.Contains("iPhone10");
        }
    }

    public static bool Mobile
    {
        get
        {
            return Application.isMobilePlatform;
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Sets the mixer's exposed AllVolume to -81 dB when focus is lost and back to 0 dB when it
        // returns; pausing does the same below.
        mixer.SetFloat("AllVolume", focusStatus ? 0 : -81);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        mixer.SetFloat("AllVolume", pauseStatus ? -81 : 0);
    }

    /// <summary>
    /// Fills the global and friends score panels for the world at index from GameState scores, at
    /// most five rows each, and does nothing on logo or credits entries. Update calls it when the
    /// board opens on a new world, on a fresh leaderboard press, and when new scores arrive.
    /// </summary>
    public void RebuildBoard()
    {
        if (index >= LogoCount && index < Worlds.Count - 1)
        {
            var wn = Worlds[index].talky.WorldName;
            // best is the friends list (GetScores with false) and top is the global list; Take(5)
            // limits both, so the count in each title is at most five.
            var best = GameState.Instance.GetScores(wn, false).Take(5).ToList();
            var top = GameState.Instance.GetScores(wn).Take(5).ToList();

            if (top.Any())
            {
                Scoreboard.WorldTitle.text = string.Format(I2.Loc.ScriptLocalization.MainMenu.MarathonTopGlobal, Mathf.Min(top.Count(), 10));
                // Rows are numbered from 1 and the player's own row is wrapped in Highlight;
                // Aggregate joins rows with newlines and needs a non-empty list, which the Any
                // check above ensures.
                Scoreboard.WorldNames.text = top.Select((s, i) => s.IsPlayer ? BasicLevelSelect.Highlight(string.Concat(i + 1, ". ", s.Name)) : string.Concat(i + 1, ". ", s.Name)).Aggregate((s1, s2) => s1 + "\n" + s2);
                Scoreboard.WorldScores.text = top.Select(s => string.Format(s.IsPlayer ? BasicLevelSelect.Highlight("{0:N0}") : "{0:N0}", s.Value)).Aggregate((s1, s2) => s1 + "\n" + s2);
                if (ar)
                {
                    Scoreboard.WorldTitle.text = ArabicSupport.ArabicFixer.Fix(Scoreboard.WorldTitle.text);
                    Scoreboard.WorldNames.text = ArabicSupport.ArabicFixer.Fix(Scoreboard.WorldNames.text);
                    Scoreboard.WorldScores.text = ArabicSupport.ArabicFixer.Fix(Scoreboard.WorldScores.text);
                }
            }

            // With one entry or none, which may be only the player, the friends panel is hidden.
            if (best.Count <= 1)
            {
                Scoreboard.FriendsTitle.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                Scoreboard.FriendsTitle.text = string.Format(I2.Loc.ScriptLocalization.MainMenu.MarathonTopFriends, Mathf.Min(best.Count(), 5));
                Scoreboard.FriendNames.text = best.Select((s, i) => s.IsPlayer ? BasicLevelSelect.Highlight(string.Concat(i + 1, ". ", s.Name)) : string.Concat(i + 1, ". ", s.Name)).Aggregate((s1, s2) => s1 + "\n" + s2);
                Scoreboard.FriendScores.text = best.Select(s => string.Format(s.IsPlayer ? BasicLevelSelect.Highlight("{0:N0}") : "{0:N0}", s.Value)).Aggregate((s1, s2) => s1 + "\n" + s2);
                Scoreboard.FriendsTitle.transform.parent.gameObject.SetActive(true);
                if (ar)
                {
                    Scoreboard.FriendsTitle.text = ArabicSupport.ArabicFixer.Fix(Scoreboard.FriendsTitle.text);
                    Scoreboard.FriendNames.text = ArabicSupport.ArabicFixer.Fix(Scoreboard.FriendNames.text);
                    Scoreboard.FriendScores.text = ArabicSupport.ArabicFixer.Fix(Scoreboard.FriendScores.text);
                }
            }
        }
    }

    /// <summary>
    /// CurrentWorld is set when a world is launched and NewUnlock is cleared at that point; Start
    /// and the captions compare both against world names.
    /// </summary>
    static public string CurrentWorld;
    static public string NewUnlock;

    public HighScores Scoreboard;
    public Material Widget, Section;

    /// <summary>
    /// Static, so finished-world flags stay readable from other code after the scene changes.
    /// </summary>
    public static bool[] FinishedWorlds = new bool[3];

    int TotalDeaths = 0;

    public static bool GameCenter;

    /// <summary>
    /// Set to 1 just before the loaded scene is allowed to activate.
    /// </summary>
    public static float FadeIn;

    public RectTransform GPGWindow;
    public Button PlayAchievementsButton;
    public Button PlayLeaderboardsButton;
    public Button PlaySignoutButton;
    public Button GiantDismissButton;
    /// <summary>
    /// Refreshed each Update from the window's active state; while true, Gestures returns None so
    /// touches meant for the window do not steer the menu.
    /// </summary>
    bool GooglePlayWindowVisible;

    /// <summary>
    /// PlayerPrefs key holding "True" or "False"; "True" skips the automatic sign-in prompt in
    /// Start.
    /// </summary>
    public static string DeclinedLoginKey = "DeclinedLogin";

    static int applied = 2;

    /// <summary>
    /// Scales the two-second pulse applied to field of view and camera depth, and the circular
    /// wobble radius.
    /// </summary>
    public float fovPulseMagnitude = 1;
    public float distancePulseMagnitude = 1;
    public float wobbleMag = 1;

    Vector3 vel;
    Quaternion rot;
    float fov;
    Vector3 pos;
    /// <summary>
    /// Non-null once a world load starts, which switches Update from input handling to the loading
    /// fade; activation is held back until the fade completes.
    /// </summary>
    AsyncOperation load;


    /// <summary>
    /// Set once index reaches a world; when the menu reloads with index 0, Update jumps straight to
    /// latest instead of replaying the logos.
    /// </summary>
    public static bool Playing = false;

    float lvel, angle;
    /// <summary>
    /// fadeWhite is the time the load reached 0.9 (0 before that), flash a 0.2 s white burst on
    /// selection, and slowzoom the degrees taken off the field of view while loading.
    /// </summary>
    float fadeWhite, flash, slowzoom;
    Color box = Color.black;

    /// <summary>
    /// Start position and time of the most recent touch that began, used to measure the swipe when
    /// it ends.
    /// </summary>
    Vector2 tpos;
    float time;
    Vector2 click;
    /// <summary>
    /// Set to 1 on the matching input and decayed every frame; they drive arrow damage, widget bob
    /// and dimming.
    /// </summary>
    float Rpush, Lpush, Upush, Dpush;

    /// <summary>
    /// Returns the first finished touch: moving more than 10% of screen width within 0.5 s is a
    /// swipe along the dominant axis, and a shorter touch under 1 s is a tap stored in click. On a
    /// 1000 px screen, 150 px right in 0.3 s gives Left and 50 px in 0.8 s gives Anywhere; a 150 px
    /// swipe over 0.7 s gives None.
    /// </summary>
    public Gesture Gestures()
    {
        if (GooglePlayWindowVisible)
        {
            return Gesture.None;
        }
        if (Input.touchCount > 0)
        {
            foreach (var t in Input.touches)
            {
                if (t.phase == TouchPhase.Began)
                {
                    tpos = t.position;
                    time = Time.time;
                }
                if (t.phase == TouchPhase.Ended)
                {
                    var diff = t.position - tpos;
                    var t2 = Time.time - time;
                    if (Mathf.Abs(diff.magnitude) > .1f * Screen.width)
                    {
                        if (t2 < .5f)
                        {
                            if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
                            {
                                if (diff.x > 0)
                                {
                                    return Gesture.Left;
                                }
                                else
                                {
                                    return Gesture.Right;
                                }
                            }
                            else
                            {
                                if (diff.y > 0)
                                {
                                    return Gesture.Up;
                                }
                                else
                                {
                                    return Gesture.Down;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (t2 < 1f)
                        {
                            click = t.position;
                            return Gesture.Anywhere;
                        }
                    }
                }
            }
        }
        return Gesture.None;
    }

    float slowdown = 1;
    /// <summary>
    /// Per-frame driver: updates the leaderboard state and warnings, eases angle toward index,
    /// feeds shader globals and the palette, handles one input action or the loading fade, then
    /// refreshes arrows, widgets, camera motion, captions and credits.
    /// </summary>
    void Update()
    {

        mixer.SetFloat("SoundVol", Settings.Sound);
        mixer.SetFloat("MusicVol", Settings.Music);
        // Scores count as online only after GameState.NewScores has been seen once while signed
        // in.
        online = Social.localUser.authenticated && scoresloaded;
        // The leaderboard is possible only on a world entry in Trial mode, online, with a rank for
        // that world and no load under way.
        var canboard = index >= LogoCount && index < Worlds.Count - 1 && Mode == GameMode.Trial && online && GameState.Instance.HasRank(Worlds[index].talky.WorldName) && load == null;

        GooglePlayWindowVisible = GPGWindow.gameObject.activeInHierarchy;
        GPG.interactable = !GooglePlayWindowVisible;

        Leaderboard.enabled = canboard;
        GPG.gameObject.SetActive(!(index < LogoCount));
        // Beyond being possible, the board shows only while the leaderboard input is held or
        // LeaderboardThing is touched.
        canboard &= Runput.LEADER || LeaderboardThing.Touched;
        // leader eases between 0 and 1 over about 0.1 s; it sets the scoreboard alpha and, further
        // down, dims the palette.
        leader = Mathf.SmoothDamp(leader, canboard ? 1 : 0, ref leadervel, .1f);

        // Rebuilds only when the board is shown on a world other than the last one built.
        if (canboard && leaderindex != index)
        {
            leaderindex = index;
            RebuildBoard();
        }
        Scoreboard.GetComponent<CanvasGroup>().alpha = leader;
        // leaderdown makes a held button rebuild once per press, not every frame.
        if (Runput.LEADER)
        {
            if (!leaderdown)
            {
                leaderdown = true;
                RebuildBoard();
            }
        }
        else
        {
            leaderdown = false;
        }
        // The flag is cleared after use so each score update triggers one rebuild.
        if (GameState.NewScores)
        {
            scoresloaded = true;
            RebuildBoard();
            GameState.NewScores = false;
        }




        // warnup grows 0.1 per frame once the demo splash is dismissed, or at once outside the
        // demo.
        if (!Demo || DemoSplashDismissed)
        {
            warnup += .1f;
        }
        // The demo splash alpha goes from 1 to 0 over about ten frames of warnup.
        if (Demo)
        {
            var w = warnings[2].color;
            w.a = 1 - Mathf.Clamp01(warnup);
            warnings[2].color = w;
        }

        var off = true;
        // With three warnings, entry 0 uses offset 1 and entry 1 offset 0.5; at fadein 0.5 and
        // full warnup their alphas are 1 and 0.5, and at fadein 1 both reach 0, which sets off and
        // disables every warning.
        for(int i = 0; i < 2; i++)
        {
            var fade = Mathf.Clamp01(warnup) - Mathf.Clamp01(fadein * 2 - (warnings.Length - 1 - i) * .5f);
            off &= warnup > 0 && fade <= 0;
            var warn = warnings[i];
            var c = warn.color;
            c.a = fade;
            warn.color = c;
        }

        if (off)
        {
            foreach (var w in warnings)
            {
                w.enabled = false;
            }
        }

        // Music starts once the player reaches the quit/start entry and restarts if it has
        // stopped.
        if (!TrailerMode && index >= LogoCount - 1 && !music.isPlaying)
        {
            music.Play();
        }
        ++flow;
        Sun.localScale = SunSize;
        var cam = GetComponent<Camera>();
        Time.timeScale = 1;
        // A NaN angle snaps to index so later floor and ceil lookups stay valid.
        angle = Mathf.SmoothDamp(angle, index, ref lvel, .2f);
        if(float.IsNaN(angle))
        {
            angle = index;
        }
        // delta is 1 at even angles and 0 at odd ones: angle 2 gives 1, 3 gives 0, 2.5 gives 1 - 2
        // * 0.25 = 0.5, so the letterbox sides swap widths from entry to entry.
        var delta = 1 - 2 * Mathf.Abs(Mathf.Round(angle * .5f) - angle * .5f);
        // amt narrows the letterbox by 0.2 at angle 0 and by nothing at the last entry.
        var amt = (1 - Mathf.Clamp01(angle / (Worlds.Count - 1))) * .2f;
        // mag keeps the letterbox shut until angle passes LogoCount - 2 on desktop or LogoCount -
        // 1 on mobile, reaching full one entry later; the final subtraction closes it again toward
        // the credits entry.
        var mag = Mathf.Clamp01(angle - (LogoCount - (Mobile ? 1 : 2)));
        Shader.SetGlobalFloat("_PixelBoxWidth", Mathf.Floor(Screen.height / SmoothCam.PPP) / 5);
        Shader.SetGlobalFloat("_LetterBoxLeft", Mathf.Clamp01(Mathf.Lerp(1, .8f, delta) - amt) * mag - Mathf.Clamp01(angle - (Worlds.Count - 2)));
        Shader.SetGlobalFloat("_LetterBoxRight", (Mathf.Lerp(.8f, 1, delta) - amt) * mag - Mathf.Clamp01(angle - (Worlds.Count - 2)));

        {
            // Palettes of the entries below and above angle are blended by its fractional part, so
            // colors crossfade as the camera moves between worlds.
            ColorPalette.Set(Worlds[Mathf.Max(Mathf.FloorToInt(angle), 0)].Basic, 0);
            ColorPalette.Blend2D(Worlds[Mathf.Min(Mathf.CeilToInt(angle), Worlds.Count - 1)].Basic, Worlds[Mathf.Max(Mathf.FloorToInt(angle), 0)].Nightmare, Worlds[Mathf.Min(Mathf.CeilToInt(angle), Worlds.Count - 1)].Nightmare, angle % 1, 0, 0);

            Shader.SetGlobalFloat("_Whiten", 1);
            ColorPalette.Curve(.03f, flow / 120f, 0);
            // fadein starts growing only after the first logo, so the scene opens from black.
            if (index > 0)
            {
                fadein += Player.ScreenRate * 2;
            }
            ColorPalette.Multiply((Color.white * Mathf.Clamp01(fadein)), 0);
        }

        // modes is 0 in the demo or when Trial is locked for this entry, giving one selectable
        // mode, and 1 otherwise.
        var modes = Demo ? 0 : (TrialUnlocked[index] && Leaderboards) ? 1 : 0;
        int modeIndex = (int)Mode;
        // Input is read only while no load is running; during a load the else branch runs the exit
        // fade instead.
        if (load == null)
        {
            var gesture = Gestures();
            var screenPos = Vector2.zero;
            var screenRadius = 0f;
            var inRadius = false;
            if (index >= LogoCount && index < Worlds.Count - 1)
            {
                // The widget centre and its half-width projected to screen, rescaled from camera
                // pixels to screen pixels, form a circle; a tap inside it acts like the select
                // input.
                var canvasScale = (float)Screen.height / Camera.main.pixelHeight;
                screenPos = Camera.main.WorldToScreenPoint(Worlds[index].Widget.bounds.center);
                screenRadius = ((Vector2)Camera.main.WorldToScreenPoint(Worlds[index].Widget.bounds.center + new Vector3(Worlds[index].Widget.bounds.extents.x, 0, 0)) - screenPos).magnitude;
                screenPos *= canvasScale;
                screenRadius *= canvasScale;
                if (gesture == Gesture.Anywhere)
                {
                    Debug.Log(screenRadius);
                    Debug.Log(screenPos);
                    Debug.Log(click);
                    inRadius = (screenPos - click).magnitude < screenRadius;
                }
            }
            if (index >= LogoCount)
            {
                Playing = true;
            }
            // On returning to the menu after play, the camera jumps to the latest world instead of
            // stepping through the logos.
            if (index == 0 && Playing)
            {
                angle = index = latest;
                pos = Worlds[index].transform.position;
            }
            // Back quits from the quit entry, returns from any world to the quit entry (clearing
            // Playing), and advances through the logos.
            if (Runput.BACK)
            {
                if (index == LogoCount - 1)
                {
                    Application.Quit();
                }
                else if (index > LogoCount - 1)
                {
                    index = LogoCount - 1;
                    Playing = false;
                }
                else
                {
                    ++index;
                    whoosh.Play();
                }
            }
            else if ((index < LogoCount - (Mobile ? 1 : 0) && ((gesture == Gesture.Anywhere && Mobile) || (Runput.ANY && !Mobile))) || (index == LogoCount - 1 && Mobile && gesture == Gesture.Right))
            {
                // This branch advances through logos on any key (desktop) or a tap (mobile); on
                // mobile the quit entry needs a right swipe to reach the first world. In the demo
                // the first such input only dismisses the splash.
                if (Demo && !DemoSplashDismissed)
                {
                    DemoSplashDismissed = true;
                }
                else
                {
                    ++index;
                    whoosh.Play();
                }
            }
            else if (Runput.LEFT || gesture == Gesture.Left)
            {
                // Left stops at the first world, so it never returns to the quit entry.
                if (index > LogoCount)
                {
                    --index;
                    whoosh.Play();
                    Lpush = 1;
                }
            }
            else if (Runput.RIGHT || gesture == Gesture.Right)
            {
                // Right stops at the credits entry, and reaching it restarts the credit roll from
                // 0.
                if (index < Worlds.Count - 1)
                {
                    ++index;
                    if (index == Worlds.Count - 1)
                    {
                        creditroll = 0;
                    }
                    whoosh.Play();
                    Rpush = 1;
                }
            }
            else if (Runput.DOWN || gesture == Gesture.Down)
            {
                // Only the raw index changes here; the wrap into valid modes happens after the
                // input chain, and with a single mode the locked sound plays.
                modeIndex--;
                Dpush = 1;
                if (modes == 0)
                {
                    locked.Play();
                }
                else
                {
                    nav.Play();
                }
            }
            else if (Runput.UP || gesture == Gesture.Up)
            {
                modeIndex++;
                Upush = 1;
                if (modes == 0)
                {
                    locked.Play();
                }
                else
                {
                    nav.Play();
                }
            }
            else if (Runput.SELECT || inRadius)
            {
                // Launching needs a world entry, enough coins or UnlockEverything, the first world
                // only in the demo, and sign-in for Trial; a failed check plays the locked sound
                // and dims the widgets through lockbuzz.
                if (index >= LogoCount && index < Worlds.Count - 1)
                {
                    if (collectedCoins >= Worlds[index].talky.CoinThreshold || UnlockEverything)
                    {
                        if (!Demo || index == LogoCount)
                        {
                            if (Mode != GameMode.Trial || Social.localUser.authenticated)
                            {
                                // flash starts a 0.2 s white burst that decays below.
                                flash = .2f;
                                loadstart.Play();
                                var world = Worlds[index].talky.WorldName;
                                CurrentWorld = world;
                                NewUnlock = null;
                                // Other modes resume the world's saved current level; Trial gets
                                // null and starts from the world's first level.
                                var levelName = Mode != GameMode.Trial ? GameState.Instance.GetCurrent(world) : null;
                                // Run totals are reset before a new world begins.
                                Player.TotalCoins = Player.TotalDeaths = 0;
                                // Falls back to the world's first level when there is no saved
                                // level, or it is not in the build. Trial mode always takes this
                                // path because levelName is null.
                                if (!Application.CanStreamedLevelBeLoaded(levelName) || string.IsNullOrEmpty(levelName))
                                {
                                    levelName = Talky.AllLevels.Where(l => l.WorldName == world).FirstOrDefault().FullName;
                                }
                                Talky.CurrentWorld = world;
                                // The gun for the run comes from the level record whose FullName
                                // matches the scene being loaded.
                                Player.CurrentGun = Talky.AllLevels.First(l => l.FullName == levelName).Gun;
                                load = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(levelName);
                                // With activation held, Unity stops reporting progress at 0.9
                                // until allowSceneActivation is set, which the loading branch does
                                // after the fade.
                                load.allowSceneActivation = false;
                            }
                            else
                            {
                                locked.Play();
                                lockbuzz = .3f;
                                // Selecting Trial without sign-in prompts for it; success loads
                                // scores and failure stores the declined flag.
                                Social.localUser.Authenticate(b =>
                                {
                                    PlayerPrefs.SetString(DeclinedLoginKey, (!b).ToString());
                                    if (b)
                                    {
                                        GameState.Instance.SetScores();
                                    }
                                });
                            }
                        }
                        else
                        {
                            locked.Play();
                            lockbuzz = .3f;
                        }
                    }
                    else
                    {
                        locked.Play();
                        lockbuzz = .3f;
                    }
                }
            }
            // Wraps the vertical selection into the range of available modes. With modes = 0 the
            // result is always 0, so up/down only plays the locked sound. With modes = 1,
            // modeIndex = -1 gives (-1+1+1)%2 = 1 and modeIndex = 2 gives (2+2)%2 = 0, so the
            // selection cycles between the first two modes.
            Mode = (GameMode)((modeIndex + modes + 1) % (modes + 1));
            // On world entries index is clamped so it never passes the credits entry.
            index = index >= LogoCount ? Mathf.Clamp(index, 1, Worlds.Count - 1) : index;
            // The camera base eases toward the target entry over about 0.1 s.
            pos = Vector3.SmoothDamp(pos, Worlds[index].transform.position, ref vel, .1f);
        }
        else
        {
            // While loading, the view zooms in at 5 degrees per second and the music pitch drops
            // 2% per frame, down to at least 0.01.
            slowzoom += Time.deltaTime * 5;
            slowdown *= .98f;
            music.pitch = Mathf.Clamp(slowdown, .01f, 1f);
            ColorPalette.Cycle(Time.time / 7 % 1, 0);
            if (fadeWhite > 0)
            {
                // progress goes from 0 to 1 over 0.5 s of white fade; halfway it swaps the start
                // sound for the end sound once, and past 1 the scene is allowed to activate.
                var progress = (Time.time - fadeWhite) / .5f;
                box = Color.white * Mathf.Clamp01(progress);
                box.a = 1;
                if (progress > .5f && !endplayed)
                {
                    endplayed = true;
                    loadend.Play();
                    loadstart.Stop();
                }
                ColorPalette.Add(box, 0);
                if (progress > 1)
                {
                    MenuCam.FadeIn = 1;
                    load.allowSceneActivation = true;
                }
            }
            else if (load.progress >= .9f)
            {
                // Reaching 0.9 means the scene is loaded and waiting, so the white fade starts
                // from this moment.
                fadeWhite = Time.time;
            }
        }
        // Horizontal pushes fade over five frames and vertical pushes over ten.
        Rpush = Mathf.Clamp01(Rpush - .2f);
        Lpush = Mathf.Clamp01(Lpush - .2f);
        Upush = Mathf.Clamp01(Upush - .1f);
        Dpush = Mathf.Clamp01(Dpush - .1f);
        {
            var pb = new MaterialPropertyBlock();
            // The right arrow's alpha rises from 0 at the quit entry to 1 at the first world and
            // falls to 0 on the credits entry; the left arrow starts rising only after the first
            // world.
            pb.SetColor("_Color", new Color(1, 1, 1, Mathf.Clamp01(angle - (LogoCount - 1)) - Mathf.Clamp01(angle - (Worlds.Count - 2))));
            pb.SetFloat("_Damage", Rpush);
            RightArrow.SetPropertyBlock(pb);
        }
        {
            var pb = new MaterialPropertyBlock();
            pb.SetFloat("_Damage", Lpush);
            pb.SetColor("_Color", new Color(1, 1, 1, Mathf.Clamp01(angle - LogoCount) - Mathf.Clamp01(angle - (Worlds.Count - 2))));
            LeftArrow.SetPropertyBlock(pb);
        }
        for (int i = LogoCount; i < Worlds.Count - 1; i++)
        {
            // Brightness is 1 for the centred world and 0 one entry away, so angle i + 0.25 gives
            // 0.75; lockbuzz and vertical pushes dim all widgets.
            var bright = 1 - Mathf.Clamp01(Mathf.Abs(angle - i) + lockbuzz + Mathf.Clamp01(Upush + Dpush) * .3f);
            var pb = new MaterialPropertyBlock();
            pb.SetColor("_Color", new Color(bright, bright, bright, bright));
            Worlds[i].Widget.SetPropertyBlock(pb);
            // Widgets bob up to 0.5 units from their stored rest positions while up or down is
            // pushed.
            Worlds[i].Widget.transform.position = wpos[i] + Vector3.up * (Upush - Dpush) * .5f;
            // In the demo, the last two worlds show locked.
            if (Worlds[i].talky.CoinThreshold > collectedCoins || ((Demo && (i == Worlds.Count - 2 || i == Worlds.Count - 3))))
            {
                Worlds[i].Widget.sprite = Lock;
            }
            else if (modes == 0)
            {
                Worlds[i].Widget.sprite = Play;
            }
            else
            {
                // With two modes the sprite follows Mode: PlayChange, Trial or Nightmare.
                Worlds[i].Widget.sprite = options[(int)Mode];
            }
        }

        // The pulse curve is sampled over a repeating two-second cycle with t from 0 to 1.
        var pulse = this.pulse.Evaluate(Time.time % 2 / 2);

        // The field of view never drops below 5 degrees, even while slowzoom grows during loading.
        cam.fieldOfView = Mathf.Max(fov + pulse * fovPulseMagnitude - slowzoom, 5);
        // The camera traces a circle of radius wobbleMag about every 6.3 seconds on top of the
        // pulse offset in depth.
        transform.position = pos + Vector3.forward * pulse * distancePulseMagnitude + new Vector3(Mathf.Cos(Time.time), Mathf.Sin(Time.time)) * wobbleMag;
        transform.localRotation = Quaternion.Euler(Mathf.Cos(Time.time), Mathf.Sin(Time.time * 1.3f), Mathf.Sin(Time.time * 1.5f) * 2) * rot;

        // A flash of 0.2 adds full white, fading to none over 0.2 s.
        var flashcolor = Color.white * (flash / .2f);
        ColorPalette.Add(flashcolor, 0);

        // Caption priority on a world: demo lock, coins still needed, newly unlocked, Trial score,
        // then Scavenger progress.
        if (index >= LogoCount && index < Worlds.Count - 1)
        {
            top.text = Worlds[index].talky.WorldTitle;
            if (Demo && (index == Worlds.Count - 2 || index == Worlds.Count - 3))
            {
                bottom.text = I2.Loc.ScriptLocalization.Demo.LockedWorld;
            }
            else if (Worlds[index].talky.CoinThreshold > collectedCoins)
            {
                // Shows the coins still missing: threshold 100 with 60 collected shows 40.
                bottom.text = string.Format(I2.Loc.ScriptLocalization.MainMenu.AtomiksNeeded, Worlds[index].talky.CoinThreshold - collectedCoins);
            }
            else if (index >= LogoCount + 1 && Worlds[index].talky.WorldName == NewUnlock)
            {
                bottom.text = I2.Loc.ScriptLocalization.MainMenu.WorldUnlocked;
            }
            else if (Mode == GameMode.Trial)
            {
                if (Social.localUser.authenticated && online)
                {
                    var extra = BasicLevelSelect.Highlight(BasicLevelSelect.Lookup("tab", true) + (Player.gamepad ? " / " + BasicLevelSelect.Lookup(Runput.isPlayStation ? "triangle" : "y") : string.Empty));
                    var rank = GameState.Instance.GetRank(Worlds[index].talky.WorldName);
                    var fRank = GameState.Instance.FriendRank(Worlds[index].talky.WorldName);

                    var loc = string.Format(I2.Loc.ScriptLocalization.MainMenu.MarathonMode, GameState.Instance.GetScore(Worlds[index].talky.WorldName), rank, fRank, extra);
                    // The first line of the localized text holds pipe-separated parts; the rank
                    // part is kept only when rank > 0 and the friend rank only when both are
                    // positive. Mobile keeps just the first line and drops the second.
                    var segs = loc.Split('\n');
                    {
                        var s2 = segs[0].Split('|');
                        segs[0] = s2[0] + (rank <= 0 ? string.Empty : "|" + s2[1] + (fRank <= 0 ? string.Empty : "|" + s2[2]));
                        if (Mobile)
                        {
                            loc = segs[0];
                        }
                        else
                        {
                            loc = segs[0] + "\n" + segs[1];
                        }
                    }
                    bottom.text = loc;
                }
                else
                {
                    // Offline, only the first line of the localized text is shown, filled with the
                    // stored score.
                    bottom.text = string.Format(I2.Loc.ScriptLocalization.MainMenu.MarathonModeOffline.Split('\n').FirstOrDefault(), GameState.Instance.GetScore(Worlds[index].talky.WorldName));
                }
            }
            else
            {
                // Scavenger progress appears as collected/total for this world, such as 12/30.
                bottom.text = string.Format(I2.Loc.ScriptLocalization.MainMenu.ScavengerMode, worldCollected[index] + "/" + worldTotal[index]);
            }
        }
        else if (index == LogoCount - 1 && !Mobile)
        {
            top.text = string.Format(I2.Loc.ScriptLocalization.MainMenu.Quit);
            // A percent of 0.51 shows as 51 together with the total deaths; with no coins at all
            // the start text shows instead.
            bottom.text = percent > 0 ? string.Format(I2.Loc.ScriptLocalization.MainMenu.TotalAtomiks, Mathf.FloorToInt(percent * 100)) + "\n" + string.Format(I2.Loc.ScriptLocalization.PauseMenu.Deaths, TotalDeaths) : I2.Loc.ScriptLocalization.MainMenu.Start;
        }
        else
        {
            top.text = string.Empty;
            bottom.text = string.Empty;
        }
        // While loading, the loading text replaces whatever caption was chosen.
        if (load != null)
        {
            bottom.text = I2.Loc.ScriptLocalization.MainMenu.Loading;
        }
        if (ar)
        {
            top.text = ArabicSupport.ArabicFixer.Fix(top.text);
            bottom.text = ArabicSupport.ArabicFixer.Fix(bottom.text);
        }

        // lockbuzz loses 10% per frame, so the widgets brighten again after a refused selection.
        flash = Mathf.Clamp01(flash - Time.deltaTime);
        lockbuzz = Mathf.Clamp01(lockbuzz * .9f);
        Shader.SetGlobalFloat("_ppp", SmoothCam.PPP);
        ++flow;
        // flow walks an 8 by 8 frame grid: _XFrame cycles 0 to 7 and _YFrame counts down from 7
        // every eight steps.
        Shader.SetGlobalFloat("_XFrame", flow % 8);
        Shader.SetGlobalFloat("_YFrame", 7 - (flow / 8) % 8);
        Shader.SetGlobalFloat("_ScreenRatio", Camera.main.aspect);

        // The text color is sampled before the leaderboard dimming below, so captions and the
        // scoreboard keep the undimmed palette color.
        var baseColor = ColorPalette.Sample(51, 0);
        // mul is 1 while leader is at most 0.5, dropping to 0.5 at leader 1, which halves and
        // half-desaturates the palette behind the open scoreboard.
        var mul = Mathf.Clamp01(1.5f - leader);
        ColorPalette.Multiply(Color.white * mul, 0);
        ColorPalette.Desaturate(1f - mul, 0);
        ColorPalette.SetIndices(4);
        ColorPalette.Rotate(.0015f, -.015f, 4);
        // Apply runs after every palette change made this frame.
        ColorPalette.Apply();
        Scoreboard.WorldScores.color = Scoreboard.FriendScores.color = Scoreboard.WorldNames.color = Scoreboard.FriendNames.color = Scoreboard.WorldBox.color = Scoreboard.FriendsBox.color = baseColor;
        // Credits fade in with the square of the approach to the credits entry.
        Credits.color = new Color(0, 0, 0, Mathf.Pow(Mathf.Clamp01(angle - (Worlds.Count - 2)), 2));
        // creditroll from 1 to 41 seconds maps to a fall of 0 to 1, so the credits hold for the
        // first second and then scroll.
        var fallpercent = Mathf.Clamp01((creditroll - 1f) / (40f));
        Credits.rectTransform.anchorMin = new Vector2(1f / 8, fallpercent);
        Credits.rectTransform.anchorMax = new Vector2(7f / 8, fallpercent);
        Credits.rectTransform.pivot = new Vector2(.5f, 1 - fallpercent);

        Shader.SetGlobalColor("_LetterLineColor", baseColor);
        Shader.SetGlobalColor("_LetterBoxColor", box + flashcolor);
        top.color = bottom.color = baseColor;
        // The roll advances only on the credits entry and restarts every 41 seconds.
        if (index == Worlds.Count - 1)
        {
            creditroll += Time.deltaTime;
            creditroll = creditroll % 41f;
        }
    }

    /// <summary>
    /// Frame counter for the palette curve and the shader frame grid.
    /// </summary>
    int flow = 0;

    Sprite[] options;
    float nvel;
    /// <summary>
    /// Captured in Start and written back each frame, so the sun keeps its original scale.
    /// </summary>
    Vector3 SunSize;
    public Transform Sun;
    float warnup;

    /// <summary>
    /// Update reads at least three entries; index 2 is the demo splash and the first two fade with
    /// fadein.
    /// </summary>
    public Graphic[] warnings;

    /// <summary>
    /// Set to 0.3 when a selection is refused; it dims every world widget while it decays.
    /// </summary>
    float lockbuzz;

    float leader = 0, leadervel;
    /// <summary>
    /// World the scoreboard was last built for, so the board is rebuilt only when the shown world
    /// changes.
    /// </summary>
    int leaderindex;
    bool leaderdown;

    /// <summary>
    /// scoresloaded becomes true the first time GameState reports new scores and stays true.
    /// </summary>
    bool online, scoresloaded;

    /// <summary>
    /// In the demo, the first advance input sets this and hides the splash instead of moving.
    /// </summary>
    bool DemoSplashDismissed;

    float creditroll = 0f;
    public Texture2D overlay;

    /// <summary>
    /// Ensures the load-end sound plays only once during the white fade.
    /// </summary>
    bool endplayed;
}
