/*
 * Runs the player of an auto-scrolling level in which the camera sets the pace, and it also drives
 * the whole screen's palette effects. Init builds input bindings, the x-sorted checkpoint and
 * palette lists and the sound pool, then calls Place to spawn at the chosen checkpoint; Init must
 * run before the first Update. Each live frame, Update runs KeepPace, GunLoop, drag and Move in
 * that order. It records breadcrumb points, advances checkpoints and, at the last checkpoint,
 * scores the level and reports achievements and unlocks. A death runs Die, then ResetLevel on
 * every following frame, which freezes time, rewinds along the breadcrumbs and finally calls Place
 * again. LateUpdate layers fades, flashes and colour rotation onto the palette that Update built,
 * and then applies it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using I2.Loc;
using InControl;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using UnityEngine.UI;

/// <summary>
/// Subclasses provide GunName and override GunLoop. OnEnable deactivates every instance whose
/// GunName differs from the static CurrentGun, so only one variant becomes the player that Get
/// returns.
/// </summary>
public abstract class Player : Rollider
{
    public const float regulargravity = 1.5f;

    /// <summary>
    /// One simulation step at 60 steps per second. In easy mode each step is scaled by 0.875,
    /// giving 0.875/60 ≈ 0.01458 seconds, so everything that moves by DeltaTime covers 87.5% of the
    /// distance per rendered frame.
    /// </summary>
    private const float FullSpeed = 1 / 60f;
    private const float EasySlowDown = 0.875F;
    public static float NormalDeltaTime { get { return EasyMode ? EasySlowDown * FullSpeed : FullSpeed; } }
    public static float SlowDown { get { return EasyMode ? EasySlowDown : 1; } }
    public const int MaxHearts = 2;
    public const string BINDINGS = "ControlBindings";
    public static bool EasyMode { get { return MenuCam.Mode == GameMode.Basic; } }
    /// <summary>
    /// True only in easy mode once at least one heart has been lost. It is passed to
    /// GameState.Update when a level completes.
    /// </summary>
    public bool LostShield { get { return EasyMode && Hearts < MaxHearts; } }
    bool ar;
    public AudioSource jumpsound;
    public Texture2D regularSprite;
    public Texture2D shieldSprite;
    public ParticleSystem shieldExplosion;
    [NonSerialized]
    public int Hearts = MaxHearts;
    public bool Offset
    {
        get
        {
            // Reports whether the sprite is shifted by one 1/16-unit pixel: 0.0625 × 16 floors to
            // 1 and gives true, while 0 gives false.
            return Mathf.FloorToInt(spriterenderer.transform.localPosition.x * 16) == 1;
        }
        set
        {
            // Moving the sprite and setting the global _Jitter shader value together keeps the
            // getter and the shaders in agreement.
            spriterenderer.transform.localPosition = Vector3.right * (value ? 0.0625f : 0);
            Shader.SetGlobalFloat("_Jitter", value ? 1 : 0);
        }
    }
    public static int TotalDeaths;
    public static int TotalCoins;
    public AudioSource portalhum;
    public Transform flipper;
    protected int lastBullet;
    public static bool Paused { get; set; }
    /// <summary>
    /// Losing focus outside the editor queues a pause rather than pausing at once, so Update can
    /// apply it when no dialogue or notification is showing. -81 dB sits below the mixer's -80 dB
    /// floor, so all audio is muted.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (!focusStatus && !Application.isEditor) pauseRequest = true;
        mixer.SetFloat("AllVolume", focusStatus ? 0 : -81);
    }
    /// <summary>
    /// The same as the focus handler, with the meaning of the flag inverted: true here means the
    /// application is going into the background.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && !Application.isEditor) pauseRequest = true;
        mixer.SetFloat("AllVolume", pauseStatus ? -81 : 0);
    }
    public Animator animator;
    [NonSerialized]
    public float gravity = regulargravity;
    public float waterTimeScale = 0.6f;
    protected float horizontalMod = 0.5f;
    protected float yfriction = 0.0013F;
    public static string CurrentGun = "Minigun";
    /// <summary>
    /// Breadcrumb trail of positions, indexed by checkframe. Update appends a point each time the
    /// player has moved more than √5 ≈ 2.24 units from the last one, and ResetLevel walks back
    /// along it after a death.
    /// </summary>
    private Vector3[] points = new Vector3[10000];
    public Transform WaterLevel;
    private CameraMan _man;
    /// <summary>
    /// Fixed per-rendered-frame time used by timers that must keep running while DeltaTime is zero
    /// (pause fades, invincibility, lightning decay).
    /// </summary>
    public static float ScreenRate = 1 / 60f;
    /// <summary>
    /// Simulation step used for movement. It is set to zero during a pause, the death hold and the
    /// end-of-world load, which freezes motion without stopping rendering.
    /// </summary>
    public static float DeltaTime = NormalDeltaTime;
    public CameraMan camera
    {
        // Looks up CameraMan once and caches it. Later reads reuse the cached reference unless
        // Unity reports it destroyed.
        get
        {
            if (_man != null) return _man;
            return _man = CameraMan.Get();
        }
    }
    public ParticleSystem warpEnergy;
    public ParticleSystem electricity;

    public abstract string GunName { get; }

    #region Internal
    [NonSerialized]
    public Talky talky;
    public BasicLevelSelect levelselect;
    public Collider2D Shootbox;
    public Collider2D DownShootBox;
    /// <summary>
    /// Set by OnEnable and again by Init, so Get returns the active player variant.
    /// </summary>
    private static Player instance;
    [NonSerialized]
    public int ShootClock = 0;
    [NonSerialized]
    public int DownShootClock = 0;
    [NonSerialized]
    public float StartTime;
    public AudioSource shootsound;
    public AudioSource LoseHeart;
    /// <summary>
    /// Set by a focus or pause loss, or by Pause. Update turns it into Paused only when Talky is
    /// idle and no notification is showing, then clears it.
    /// </summary>
    public static bool pauseRequest;
    public int FlashIndex = 2;
    [NonSerialized]
    public float FlashAmmount = 0;
    #endregion
    [NonSerialized]
    public int Score;
    [NonSerialized]
    public int RealScore = -1;
    public AudioSource WaterIn;
    public AudioSource WaterOut;
    public ParticleSystem shellSys;
    public ParticleSystem bulletSys;
    public ParticleSystem downBulletSys;
    public ParticleSystem flash;
    public ParticleSystem blood1;
    public ParticleSystem blood2;
    public ParticleSystem death;
    public ParticleSystem trail;
    public AudioSource trailSound;
    public ParticleSystem sparks;
    public ParticleSystem kick;
    public AudioSource deathsound;
    public AudioSource deathend;
    public GameObject pauseprefab;
    public GameObject mobilepauseprefab;
    public SpriteRenderer spriterenderer;
    public ParticleSystem warp;
    public static bool gamepad = false;
    public int WarpCount = 1;
    [NonSerialized]
    public Tally score;
    [NonSerialized]
    public float maxVel = 40;
    protected float maxHVel = 20;
    [NonSerialized]
    public List<POI> checkpoints = new List<POI>();
    protected List<POI> palettes;
    /// <summary>
    /// Pool of shootsounds sources. Slot 0 is the inspector's shootsound and the others are clones
    /// made in Init, so several shots can sound at once.
    /// </summary>
    protected AudioSource[] shots = new AudioSource[shootsounds];
    protected int curshot;
    protected float shotpitch = 1;
    private Vector3 smax;
    /// <summary>
    /// Offset from the transform to the collider centre, taken in Init. Move and the corporeal
    /// calculation add it so that wrap tests use the body's centre.
    /// </summary>
    protected Vector3 centerOffset;
    Text Notification;
    RectTransform NotificationBox;
    [NonSerialized]
    public Vector3 vel;
    [NonSerialized]
    public float hvel = SPEED;
    public const float SPEED = 17f;
    public AudioMixer mixer;
    [NonSerialized]
    public Vector3 Center;
    [NonSerialized]
    public RunActions bindings;
    private bool vsyncoverride;
    public Transform Centerer;

    [NonSerialized]
    public bool onlyshoot;
    /// <summary>
    /// Per-attempt flags read by the level-end achievement checks and reset by Place. FarSaw starts
    /// at float.MinValue and GoalPost at float.MaxValue, so the FarSaw &gt; GoalPost test fails
    /// unless both are set during the attempt.
    /// </summary>
    public static bool SawDislodged = false;
    public static bool ShipKilled = false;
    public static int TurretsKilled = 0;
    public static float FarSaw = float.MinValue;
    public static float GoalPost = float.MaxValue;

    [NonSerialized]
    public float corporeal = 1;
    protected bool ramp = false;

    /// <summary>
    /// Seed handed to each bullet particle and then incremented, so consecutive bullets get
    /// different randomSeed values. A uint wraps rather than overflowing.
    /// </summary>
    private uint rand = 0;
    protected Vector3 lastposition;
    protected bool escaping = false;
    protected Vector3 escapeVel;
    protected bool ground = false;

    private Vector3 oldpos;
    public AudioSource UpWarp;
    public AudioSource DownWarp;

    [NonSerialized]
    public bool JUMP = false;
    [NonSerialized]
    public bool GUN = false;

    public const int shootsounds = 5;
    public AnimationCurve shockRattle = new AnimationCurve();
    protected AsyncOperation levelLoad;
    [NonSerialized]
    public bool dead = false;
    private Vector3 deadPos;
    private Vector3 startPos;
    /// <summary>
    /// The checkframe at the moment of death. ResetLevel starts the rewind here and uses it to
    /// scale the rewind colour.
    /// </summary>
    int FlyTime;
    [NonSerialized]
    public int DeathCount;
    public static bool TestAnalyticsInEditor = false;
    int LevelDeaths = 0;
    /// <summary>
    /// Number of frames the game stays frozen after a death before the rewind starts.
    /// </summary>
    private const int DeathTime = 20;

    /// <summary>
    /// Counts down from 1 after a shield hit, at ScreenRate × 1.5 per frame, so it lasts 40 frames.
    /// While it is above zero, Hit ignores damage and water does not hurt.
    /// </summary>
    float invincible = 0f;

    /// <summary>
    /// Frames left in the post-death freeze, counted down by ResetLevel.
    /// </summary>
    int DeathHold;
    private Vector3 deathAvg;
    private bool reset;
    private float hue = 0;
    /// <summary>
    /// Coins secured by passing a checkpoint. CurrentPoints holds coins collected since then;
    /// ResetPoints drops them when the player respawns.
    /// </summary>
    public int BankedPoints;
    public int CurrentPoints;

    protected float xmin;
    protected float xmax;
    protected bool readyJUMP = true;
    protected bool readyGUN = true;
    protected bool changed = false;
    protected float near;
    private float lastInput;

    [NonSerialized]
    public int checkframe;
    public int frame;
    int whiteflash;
    /// <summary>
    /// Index of the checkpoint the camera has reached. playerCheck is the one behind the player and
    /// is capped at this value.
    /// </summary>
    int activeCheck;
    Image flasher;

    [NonSerialized]
    public float EnergyBlobRate = 0f;
    public int MaxEnergyBlobParticles = 40;
    public float EnergyBlobLength = 1;
    float oldcut;

    /// <summary>
    /// Seconds spent paused, accumulated in ScreenRate steps. It drives the 0.3-second desaturation
    /// and the hue wobble of the pause screen.
    /// </summary>
    float Pausing;
    bool scoreset;
    /// <summary>
    /// The checkframe recorded when the player last passed a checkpoint. The death rewind stops one
    /// point after it.
    /// </summary>
    int lastcheckframe;
    int playerCheck;

    public bool frozen = false;
    private const int fullwhite = 20;

    private float notifier;
    private bool nexted;
    public bool Notifying { get; set; }
    public ParticleSystem Drip;
    public AnimationCurve dripcurve;
    public float emitdrip = 0;
    public ParticleSystem Bubbles;
    /// <summary>
    /// The checkframe at the first checkpoint reached. Restart rewinds there instead of to the most
    /// recent checkpoint.
    /// </summary>
    int firstCheckFrame;

    /// <summary>
    /// Smoothed 0–1 multiplier on the portal hum that fades it out while dialogue or a notification
    /// is active.
    /// </summary>
    float phmod = 1;

    float phvel = 0;
    private bool requestStats;
    /// <summary>
    /// Maps a world name to the leaderboard identifier used with Social.ReportScore when a marathon
    /// run ends.
    /// </summary>
    public static Dictionary<string, string> GoogleBoards = new Dictionary<string, string>()
    {
        { "Funtown", "LEADERBOARD_ID_FUNTOWN" },
        { "Lunar", "LEADERBOARD_ID_LUNAR" },
        { "Lava", "LEADERBOARD_ID_LAVA" },
    };

    /// <summary>
    /// Maps achievement keys to platform identifiers. Keys such as BEAT_, COMPLETE_ and MARATHON_
    /// are built from the upper-cased world name, so every world must have matching entries or the
    /// dictionary lookup in SetAchievement throws.
    /// </summary>
    Dictionary<string, string> play_ids = new Dictionary<string, string>()
    {
        { "BEAT_FUNTOWN", "ACHIEVEMENT_ID_BEAT_FUNTOWN" },
        { "BEAT_LUNAR", "ACHIEVEMENT_ID_BEAT_LUNAR" },
        { "BEAT_LAVA", "ACHIEVEMENT_ID_BEAT_LAVA" },
        { "COMPLETE_FUNTOWN", "ACHIEVEMENT_ID_COMPLETE_FUNTOWN" },
        { "COMPLETE_LUNAR", "ACHIEVEMENT_ID_COMPLETE_LUNAR" },
        { "COMPLETE_LAVA", "ACHIEVEMENT_ID_COMPLETE_LAVA" },
        { "BONUS_FUNTOWN", "ACHIEVEMENT_ID_BONUS_FUNTOWN" },
        { "BONUS_LUNAR", "ACHIEVEMENT_ID_BONUS_LUNAR" },
        { "BONUS_LAVA", "ACHIEVEMENT_ID_BONUS_LAVA" },
        { "COMPLETE_ATOMIKS", "ACHIEVEMENT_ID_COMPLETE_ATOMIKS" },
        { "MARATHON_FUNTOWN", "ACHIEVEMENT_ID_MARATHON_FUNTOWN" },
        { "MARATHON_LUNAR", "ACHIEVEMENT_ID_MARATHON_LUNAR" },
        { "MARATHON_LAVA", "ACHIEVEMENT_ID_MARATHON_LAVA" },
        { "ONLY_SHOOT", "ACHIEVEMENT_ID_ONLY_SHOOT" },
        { "CENTIMORT", "ACHIEVEMENT_ID_CENTIMORT" },
        { "PACIFIST_FUNTOWN", "ACHIEVEMENT_ID_PACIFIST_FUNTOWN" },
        { "PACIFIST_LUNAR", "ACHIEVEMENT_ID_PACIFIST_LUNAR" },
        { "PACIFIST_LAVA", "ACHIEVEMENT_ID_PACIFIST_LAVA" },
        { "GOAL", "ACHIEVEMENT_ID_GOAL" },
        { "DESTROYER", "ACHIEVEMENT_ID_DESTROYER" }, 
    };

    #region Telemetry
    //Telemetry vars
    float startTime = 0;
    /// <summary>
    /// Frame-rate probe: frames are counted over SampleTime seconds, and finishing more than
    /// Tolerance (10%) early means frames are arriving faster than 60 per second.
    /// </summary>
    int frameCount = 0;
    float SampleTime = 2;
    float Tolerance = 0.10f;
    #endregion
    /// <summary>
    /// Red tint strength shown only on the pause screen. It decays there and is zeroed whenever the
    /// game is not paused.
    /// </summary>
    public static float lockfail = 0;
    public AudioSource FinalCoin;
    float punchdown;
    [NonSerialized]
    public int endFrame;
    [NonSerialized]
    public bool LevelEnded = false;
    [NonSerialized]
    public Vector3 EndLevelPoint;
    /// <summary>
    /// Per-frame chance of a lightning strike, set from the next palette POI in SetPalette.
    /// </summary>
    float LightningProbability = 0.1f;
    private Color waterColor;
    /// <summary>
    /// Distance behind the camera's level point used by KeepPace. The kill line lies DeathOffset
    /// further back.
    /// </summary>
    [NonSerialized]
    public float ScreenEdge = 5;
    public float DeathOffset = 3;
    private float wvel;
    /// <summary>
    /// Smoothed 1 above water and 0 underwater, turned into the WaterCutoff filter frequency in
    /// KeepPace.
    /// </summary>
    private float wcut;
    private bool JUMPDOWN;
    private bool GUNDOWN = true;
    public AudioSource boom;
    public Color[] BulletRainbow;
    public Color[] ExplosionRainbow;

    public static Player Get()
    {
        return instance;
    }

    /// <summary>
    /// The one handler for InputManager.OnActiveDeviceChanged, so that adding it again on each
    /// scene load after removing it never stacks copies.
    /// </summary>
    public static void PadUsed(InputDevice device)
    {
        gamepad = true;
    }

    /// <summary>
    /// Disables this object when it is not the selected gun variant, and returns before claiming
    /// the static instance.
    /// </summary>
    void OnEnable()
    {
        if (CurrentGun != GunName)
        {
            gameObject.SetActive(false);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Any particle collision or 2D collision counts as damage. Hit decides whether it costs a
    /// heart, kills, or is ignored because of invincibility.
    /// </summary>
    void OnParticleCollision(GameObject other)
    {
        Hit();
    }

    void OnCollisionEnter2D(Collision2D other)
    {
        Hit();
    }

    public void SaveBindings()
    {
        // Persists the current bindings to PlayerPrefs, then calls Runput.SetShifts so it can act
        // on the changed bindings.
        PlayerPrefs.SetString(BINDINGS, bindings.Save());
        Runput.SetShifts();
    }

    /// <summary>
    /// One-time setup whose order matters: the shot pool and centerOffset are prepared first,
    /// default bindings must exist before the saved ones load, and the checkpoint list must be
    /// built before Place uses playerCheck.
    /// </summary>
    protected override void Init()
    {
        // When the language is Arabic, the score and notification texts built later are reshaped
        // with the ArabicSupport library.
        ar = LocalizationManager.CurrentLanguageCode == "ar";
        // Widens the screen edge on wider mobile screens in Lunar scenes. For example, 2340×1080
        // gives 2.17 > 1.4433 and an edge of 7, while 1024×768 gives 1.33 and keeps 5.
        if (Application.isMobilePlatform && SceneManager.GetActiveScene().name.Contains("Lunar/") && (float)Screen.width / Screen.height > 1.4433334f) ScreenEdge = 7;
        else ScreenEdge = 5;
        vsyncoverride = Settings.VSyncOverride;
        Instantiate(Resources.Load("AllObjects"));

        spriterenderer.transform.localPosition = Vector3.zero;
        centerOffset = collider2D.bounds.center - transform.position;
        // Builds the sound pool: slot 0 is the original source and slots 1 to 4 are clones
        // parented to the player without changing their local position.
        shots[0] = shootsound;
        for (int i = 1; i < shootsounds; i++)
        {
            var go = Instantiate(shootsound.gameObject);
            go.transform.SetParent(transform, false);
            shots[i] = go.GetComponent<AudioSource>();
        }
        // Removing the handler before adding it keeps one subscription however many times Init
        // runs.
        InputManager.OnActiveDeviceChanged -= PadUsed;
        InputManager.OnActiveDeviceChanged += PadUsed;
        StartTime = Time.time;
        instance = this;
        talky = FindObjectOfType<Talky>();
        var controlManager = InControlManager.Instance;
        bindings = new RunActions();
        // Rebinding rule: reserved keys and buttons (Escape, Start, Options, Menu, the Command
        // keys, Home) cancel listening and are refused. A keyboard key replaces the action's
        // existing bindings and is accepted. Any other device binding is refused on the main
        // action and is stored on the matching Alt action instead.
        bindings.ListenOptions.OnBindingFound = (action, binding) =>
        {
            if (binding == new KeyBindingSource(new Key[] { Key.Escape }) || binding == new DeviceBindingSource(InputControlType.Start) || binding == new DeviceBindingSource(InputControlType.Options) || binding == new DeviceBindingSource(InputControlType.Menu) || binding == new KeyBindingSource(new[] { Key.Command }) || binding == new KeyBindingSource(new[] { Key.LeftCommand }) || binding == new KeyBindingSource(new[] { Key.RightCommand }) || binding == new KeyBindingSource(new Key[] { Key.Home }))
            {
                action.StopListeningForBinding();
                return false;
            }

            if (binding.DeviceName == "Keyboard")
            {
                action.ClearBindings();
                return true;
            }

            // For example, pressing a pad button while the Gun action is listening clears AltGun,
            // gives it that button and saves. Gun itself keeps its keyboard key because the
            // callback returns false.
            if (action == bindings.Gun)
            {
                bindings.AltGun.ClearBindings();
                bindings.AltGun.AddBinding(binding);
                SaveBindings();
            }
            if (action == bindings.Jump)
            {
                bindings.AltJump.ClearBindings();
                bindings.AltJump.AddBinding(binding);
                SaveBindings();
            }
            if (action == bindings.Restart)
            {
                bindings.AltRestart.ClearBindings();
                bindings.AltRestart.AddBinding(binding);
                SaveBindings();
            }
            action.StopListeningForBinding();

            return false;
        };
        // One binding per action, mouse buttons allowed, and modifier keys such as Shift accepted
        // as ordinary keys; the Shift defaults below rely on that.
        bindings.ListenOptions.IncludeModifiersAsFirstClassKeys = true;
        bindings.ListenOptions.MaxAllowedBindings = 1;
        bindings.ListenOptions.IncludeMouseButtons = true;
        bindings.ListenOptions.AllowDuplicateBindingsPerSet = true;
        bindings.ListenOptions.OnBindingAdded = (action, b) =>
        {
            SaveBindings();
        };
        // Keyboard defaults go on the main actions and pad defaults on the Alt actions, matching
        // how OnBindingFound splits devices.
        bindings.Jump.AddDefaultBinding(new Key[] { Key.LeftShift });
        bindings.AltJump.AddDefaultBinding(InputControlType.LeftBumper);
        bindings.Gun.AddDefaultBinding(new Key[] { Key.RightShift });
        bindings.AltGun.AddDefaultBinding(InputControlType.RightBumper);
        bindings.Restart.AddDefaultBinding(new Key[] { Key.Space });
        bindings.AltRestart.AddDefaultBinding(InputControlType.Action4);
        // Loaded after the defaults are added, so saved bindings take precedence over them.
        if (PlayerPrefs.HasKey(BINDINGS))
        {
            bindings.Load(PlayerPrefs.GetString(BINDINGS));
        }
        Runput.SetShifts();

        if (camera.locked) portalhum.Play();
        // When the scene has no Talky, one is created and kept across scene loads.
        if (talky == null)
        {
            talky = Instantiate(m.talkyprefab).GetComponentInChildren<Talky>();
            DontDestroyOnLoad(talky.gameObject);
        }
        levelselect = Instantiate(MenuCam.Mobile ? mobilepauseprefab : pauseprefab).GetComponentInChildren<BasicLevelSelect>();
        levelselect.BuildMenu();
        score = FindObjectOfType<Tally>();
        Notification = score.WorldMessage;
        // Trial mode shows its score box as the notification panel. Other modes use the parent of
        // the WorldMessage text.
        NotificationBox = (MenuCam.Mode == GameMode.Trial) ? score.TrialBox.transform as RectTransform : Notification.transform.parent as RectTransform;
        lastInput = Time.time;
        Application.targetFrameRate = 60;

        m.SetInitialState(talky.Current);

        m.UpdateChunks();
        // Collects every non-Nightmare POI, removes duplicates through a HashSet and sorts them by
        // x. Palettes are taken from the sorted list before it is narrowed to checkpoints, so
        // palette POIs that are not checkpoints still count.
        foreach (var item in FindObjectsOfType<POI>().Where(c => !c.Nightmare))
        {
            checkpoints.Add(item);
        }

        var set = new HashSet<POI>(checkpoints);

        checkpoints = set.ToList();
        checkpoints.Sort((a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
        palettes = checkpoints.Where(c => c.Palette != null).ToList();
        checkpoints.RemoveAll(p => !p.Checkpoint);
        // If several checkpoints set OverrideStart, the last one in x order is where the player
        // starts.
        for (int i = 0; i < checkpoints.Count; i++)
        {
            if (checkpoints[i].OverrideStart)
                playerCheck = activeCheck = i;
        }

        Place();
    }

    /// <summary>
    /// Starts an attempt: it resets hearts and per-attempt flags and moves the player to
    /// checkpoints[playerCheck], or leaves it in place when there are none. It also resets the
    /// camera and trail and runs every Spawner again. Init calls it, and so does ResetLevel after
    /// the rewind.
    /// </summary>
    public void Place()
    {
        Hearts = MaxHearts;
        SawDislodged = false;
        ShipKilled = false;
        onlyshoot = true;
        FarSaw = float.MinValue;
        GoalPost = float.MaxValue;
        TurretsKilled = 0;

        ParticleCollision.pitch = 1;
        ParticleCollision.finalCoin = false;

        ShootClock = 0;
        DownShootClock = 0;

        // A checkpoint marks where the Centerer child should land, so the transform goes to the
        // checkpoint minus the Centerer's local offset. With no checkpoints the offset is added
        // and then removed, leaving the position as it was.
        var offset = Centerer.localPosition;
        var pos = transform.position + offset;
        if (checkpoints.Count > 0)
        {
            pos = checkpoints[playerCheck].transform.position;
            pos.z = 0;
        }
        pos = pos - offset;
        transform.position = pos;
        oldpos = pos;
        camera.Reset(pos);
        // The trail index resumes at the last checkpoint's frame, so the next rewind stops there
        // instead of going back to the level start.
        checkframe = lastcheckframe;
        points[0] = pos;
        frame = 0;
        vel = Vector3.zero;
        Center = transform.position;
        foreach (var item in FindObjectsOfType<Spawner>())
        {
            item.Spawn();
        }
        if (Splash.Instance != null) Splash.Instance.Init();
    }

    /// <summary>
    /// True in levels that have a Splash while the player is below y = -1.5. It swaps the floor and
    /// ceiling meanings in Move and reverses downward shots.
    /// </summary>
    public bool flip { get { return Splash.Instance != null && transform.position.y < -1.5; } }
    /// <summary>
    /// Emits one hand-built bullet. Its position leads by two steps of vertical velocity so it
    /// keeps up with a jumping player, and its speed is always bulletSys.startSpeed along the
    /// emitter's up direction.
    /// </summary>
    protected void Fire(ParticleSystem sys)
    {
        ParticleSystem.Particle bullet = new ParticleSystem.Particle();
        bullet.position = sys.transform.position + Vector3.up * (vel.y * DeltaTime * 2);
        bullet.color = Color.white;

        bullet.velocity = sys.transform.rotation * Vector3.up * bulletSys.startSpeed;
        if (flip && sys == downBulletSys)
        {
            var vel = bullet.velocity;
            vel.y *= -1;
            bullet.velocity = vel;
        }
        bullet.size = sys.startSize;
        bullet.startLifetime = sys.startLifetime;
        bullet.lifetime = bullet.startLifetime;
        bullet.randomSeed = rand++;
        sys.Emit(bullet);
    }

    protected void makeCasing()
    {
        shellSys.Emit(1);
    }
    /// <summary>
    /// Moves one step with vel, wrapping vertically and resolving collisions. The Collide bitmask
    /// selects one of four 45° slope cases, and any remaining overlap is settled by trying x only,
    /// then y only, then not moving. Bit 2 of dir marks water.
    /// </summary>
    protected void Move()
    {
        var waterscreen = false;
        var upwarp = false;
        var cam = camera.locked;
        var f = flip;
        var pos = transform.position + vel * DeltaTime;
        var oldpos = transform.position;
        // While the camera is locked, the playfield is 22 units tall around levelPoint.y: a centre
        // more than 11 above or below it wraps by 22. oldpos is shifted as well so the slope
        // offsets stay relative.
        var h = 22;
        if (cam && pos.y + centerOffset.y - camera.levelPoint.y > h / 2)
        {
            pos -= Vector3.up * h;
            oldpos -= Vector3.up * h;
            waterscreen = true;
            upwarp = true;
        }
        else if (cam && pos.y + centerOffset.y - camera.levelPoint.y < -h / 2)
        {
            pos += Vector3.up * h;
            oldpos += Vector3.up * h;
            waterscreen = true;
        }
        int dir = 0;
        var collision = Collide(pos, int.MinValue, ref dir);

        var resetPos = transform.position;

        var oldVel = vel;
        ground = false;
        ramp = false;

        var water = (dir & 2) != 0;

        // Any bit above bit 0 means a slope. Each case sets the y change equal to the x change,
        // climbing or descending at 45°. For example, at 17 units/s and 1/60 s the player moves
        // 0.283 units in x and the same in y.
        if (collision > 1)
        {
            if ((collision & 2) != 0)
            {
                var offset = pos.x - oldpos.x;
                pos.y = oldpos.y + offset;
                vel.y = Mathf.Max(0, vel.y);
                // On slopes that face the floor, ground and ramp hold only when not flipped. The
                // 16 and 8 cases are the mirrored ones that count only underwater.
                ramp = !f;
                ground = !f;
            }
            else if ((collision & 16) != 0)
            {
                var offset = -(pos.x - oldpos.x);

                pos.y = oldpos.y + offset;
                vel.y = Mathf.Min(0, vel.y);
                ramp = f;
                ground = f;
            }
            else if ((collision & 4) != 0)
            {
                var offset = -(pos.x - oldpos.x);
                pos.y = oldpos.y + offset;
                ramp = !f;
                ground = !f;
                vel.y = Mathf.Max(vel.y, -vel.x);
            }
            else if ((collision & 8) != 0)
            {
                var offset = (pos.x - oldpos.x);
                pos.y = oldpos.y + offset;
                vel.y = Mathf.Min(vel.y, vel.x);
                ramp = f;
                ground = f;
            }

            // Slope adjustment can move the player past the wrap boundary again, so the wrap test
            // is repeated before the position is checked once more.
            if (cam && pos.y + centerOffset.y - camera.levelPoint.y > h / 2)
            {
                pos -= Vector3.up * h;
                waterscreen = true;
                upwarp = true;
            }
            else if (cam && pos.y + centerOffset.y - camera.levelPoint.y < -h / 2)
            {
                pos += Vector3.up * h;
                waterscreen = true;
            }
            collision = Collide(pos, 0, ref dir);
        }
        water |= ((dir & 2) != 0);
        // The slope attempt failed or there was a flat hit, so velocity and position revert to the
        // unresolved step and are re-wrapped. Keeping x with the old y is tried first, then y with
        // the old x, then not moving at all.
        if (collision != 0)
        {
            vel = oldVel;
            pos = transform.position + vel * DeltaTime;
            oldpos = transform.position;

            if (cam && pos.y + centerOffset.y - camera.levelPoint.y > h / 2)
            {
                oldpos -= Vector3.up * h;
                pos -= Vector3.up * h;
                waterscreen = true;
                upwarp = true;
            }
            else if (cam && pos.y + centerOffset.y - camera.levelPoint.y < -h / 2)
            {
                oldpos += Vector3.up * h;
                pos += Vector3.up * h;
                waterscreen = true;
            }

            if (Collide(new Vector3(pos.x, resetPos.y), 0, ref dir) == 0)
            {
                // Reads as (moving down) == (not flipped): a vertical stop while moving toward the
                // floor (down on land, up underwater) counts as landing.
                if (pos.y < oldpos.y == !f)
                {
                    ground = true;
                }
                pos.y = resetPos.y;
                vel.y = 0;
            }
            else if (Collide(new Vector3(resetPos.x, pos.y), 0, ref dir) == 0)
            {
                pos.x = resetPos.x;
                vel.x = 0;
            }
            else if (Collide(resetPos, 0, ref dir) == 0)
            {
                if (pos.y < oldpos.y == !f)
                {
                    ground = true;
                }
                pos = resetPos;
                vel = Vector3.zero;
            }
        }
        water |= ((dir & 2) != 0);
        // The local copy hides the field for the rest of Move.
        var invincible = this.invincible > 0;
        // Touching water hurts unless the player is invincible. The position is kept this frame
        // whether or not the hit was fatal, because the next lines assign it anyway.
        if (water && !invincible && !Hit()) transform.position = pos;

        // Clamps vertical speed to ±maxVel (40 by default). The Vector2 conversion also zeroes z.
        if (vel.y > maxVel) vel = new Vector2(vel.x, maxVel);
        if (vel.y < -maxVel) vel = new Vector2(vel.x, -maxVel);
        transform.position = pos;
        var distanceFromWater = Mathf.Abs(pos.y + centerOffset.y - camera.levelPoint.y);
        // Fades the player's solidity near the wrap boundary: distances up to 8 give 1, 9.5 gives
        // (11 − 9.5)/3 = 0.5, and 11 gives 0. When the camera is not locked it stays 1.
        corporeal = cam ? Mathf.Clamp01((h / 2 - distanceFromWater) / 3) : 1;
        // Warp particles, energy glow and sounds play only when a wrap happened this step and no
        // dialogue or notification is showing.
        if (waterscreen && talky.State == Talky.TalkyState.None && !Notifying)
        {
            warp.Emit(WarpCount);
            EnergyBlobRate = 1;
            if (upwarp) UpWarp.Play();
            else DownWarp.Play();
        }
        // Crossing y = 0 in a Splash level makes a splash 0.7 units ahead. Leaving the water
        // starts the drip; entering forces at least 5 units/s downward so the dive carries the
        // player under.
        if (Splash.Instance != null && Mathf.Sign(this.oldpos.y) != Mathf.Sign(pos.y))
        {
            Splash.Instance.Make(pos.x + 0.7F, regulargravity, vel / maxVel * regulargravity);
            if (pos.y > 0)
            {
                Drip.time = 0;
                Drip.Play();
            }
            else
            {
                if (vel.y > -5) vel.y = -5;
                Drip.Stop();
            }

        }
        if (Mathf.Sign(this.oldpos.y) > Mathf.Sign(pos.y) && talky.State == Talky.TalkyState.None)
        {
            // Volume follows impact speed with a floor of 0.5; for example, vel.y = -30 gives
            // 30/40 = 0.75.
            WaterIn.volume = Mathf.Max(0.5F, Mathf.Abs(vel.y / maxVel));
            WaterIn.Play();
        }
        else if (Mathf.Sign(this.oldpos.y) < Mathf.Sign(pos.y) && talky.State == Talky.TalkyState.None)
        {
            WaterOut.volume = Mathf.Max(0.5F, Mathf.Abs(vel.y / maxVel));
            WaterOut.Play();
        }
        // Stored in the field, not the local, so next frame's water-crossing test compares against
        // this step's final position.
        this.oldpos = pos;
    }

    /// <summary>
    /// Starts a death unless already dead or frozen. A real death after the level has ended is
    /// ignored, but a fake one from Restart is not. LevelDeaths counts both kinds, and DeathCount
    /// only real ones. It also sets the rewind start (FlyTime, deathAvg) and the DeathTime freeze.
    /// </summary>
    public void Die(bool fake)
    {
        if (dead || frozen) return;
        if (LevelEnded && !fake) return;
        LevelDeaths++;
        spriterenderer.enabled = true;
        rainbowoffset = 0;
        EnergyBlobRate = 0;
        warpEnergy.emissionRate = 0;
        Drip.Stop();

        if (talky.Current != null)
        {
            // CENTIMORT is reported when GameState.Die returns true and GameState is not in its
            // Unlocked state.
            if (GameState.Instance.Die(talky.Current) && !GameState.Instance.Unlocked)
            {
                SetAchievement("CENTIMORT");
            }
        }

        dead = true;
        if (!fake)
        {
            DeathCount++;
        }
        spriterenderer.material.SetFloat("_Damage", 1);
        reset = false;
        deathsound.Play();
        DeathHold = DeathTime;
        FlyTime = checkframe;
        deathAvg = points[checkframe];
        deadPos = transform.position;
        startPos = transform.position;
        if (checkpoints.Count > 0)
        {
            startPos = checkpoints[playerCheck].transform.position;
            startPos.z = 0;
        }
    }

    /// <summary>
    /// Returns true only when the hit kills. With the shield (easy mode and Hearts 2), a hit drops
    /// Hearts to 1, bursts the shield and grants invincibility without killing; the next hit takes
    /// Hearts to 0 and dies. Outside easy mode the first hit kills.
    /// </summary>
    public bool Hit()
    {
        if (invincible > 0 || dead) return false;
        if (EasyMode && Hearts > 1)
        {
            LoseHeart.Play();
            Hearts--;
            shieldExplosion.Play();
            camera.HeartAttack();
            invincible = 1;
            return false;
        }
        if (EasyMode) Hearts--;
        Die(false);
        return true;
    }

    /// <summary>
    /// Called once per live frame after KeepPace and before drag and Move, so subclasses can read
    /// this frame's paced velocity and input.
    /// </summary>
    protected virtual void GunLoop()
    {

    }

    /// <summary>
    /// Runs every frame while dead, in three phases. First, DeathTime frames with time frozen. Then
    /// the rewind: one trail point per frame from FlyTime back to lastcheckframe + 1. Finally it
    /// clears bullets and copies, respawns and clears dead.
    /// </summary>
    public void ResetLevel()
    {
        frame = 0;
        if (DeathHold > 0)
        {
            DeltaTime = 0;
            Time.timeScale = 0f;
            DeathHold--;
        }
        else
        {
            flipper.transform.localScale = Vector3.one;
            DeltaTime = NormalDeltaTime;
            Time.timeScale = 1f;
            // The first rewind frame starts the trail, sparks and sound and raises the sprite
            // above the level.
            if (checkframe == FlyTime)
            {
                trail.Play();
                trailSound.Play();
                sparks.Play();
                spriterenderer.sortingLayerName = "Overlay";
            }
            if (checkframe > lastcheckframe + 1)
            {
                // The end sound fires 23 points before the rewind's end, or on the first rewind
                // frame if the trail is shorter than that. For example, with lastcheckframe = 10
                // and FlyTime = 50 it plays when checkframe is 33.
                if (checkframe == Mathf.Min(FlyTime, lastcheckframe + 23))
                {
                    deathend.Play();
                }
                checkframe--;
                // a runs from near 0 toward 1 as the rewind proceeds. x follows the trail exactly,
                // while y eases 10% per frame toward both the trail and the checkpoint's height,
                // which needs at least one checkpoint.
                var a = 1 - Mathf.Clamp01(checkframe / (float)FlyTime);
                deathAvg.x = points[checkframe].x;
                deathAvg.y += (points[checkframe].y - deathAvg.y) * 0.1f;
                deathAvg.y += (checkpoints[playerCheck].transform.position.y - deathAvg.y) * 0.1f;
                // Brightness dips at mid-rewind: a = 0.5 gives i = 0 and 0.8, while either end
                // gives i = 1 and 1.0.
                var i = Mathf.Abs(a - 0.5f) * 2;
                var c = Color.white * (0.8f + i * i / 5f);
                c.a = 1;
                ColorPalette.Multiply(c, 0);
                Shader.SetGlobalFloat("_FlashMix", 1 - a);
                transform.position = deathAvg;
                camera.levelPoint = deathAvg;
            }
            else
            {
                whiteflash = fullwhite;
                spriterenderer.sortingLayerName = "Rungun";
                spriterenderer.material.SetFloat("_Damage", 0);

                // Clears all particle-collision state and destroys every Runject marked as a copy
                // before Place respawns the level.
                foreach (var item in FindObjectsOfType<ParticleCollision>())
                {
                    item.clear();
                }
                foreach (var item in Runject.All.Where(g => g.copy).Select(g => g.gameObject))
                {
                    Destroy(item);
                }
                trail.Stop();
                trailSound.Stop();
                trail.Clear();
                sparks.Stop();
                sparks.Clear();
                Place();
                LevelEnded = false;
                ResetPoints();
                spriterenderer.sortingLayerName = "Rungun";
                spriterenderer.material.SetFloat("_Damage", 0);
                dead = false;
            }
        }
    }

    /// <summary>
    /// Has no effect while already dead. It sends the player back to checkpoint index 1 and the
    /// first checkpoint's trail frame, kills with a fake death that leaves DeathCount unchanged,
    /// and wipes both banked and current coins.
    /// </summary>
    public void Restart()
    {
        if (!dead)
        {
            camera.PID.ResetError();
            playerCheck = activeCheck = 1;
            lastcheckframe = firstCheckFrame;
            Die(true);
            BankedPoints = CurrentPoints = 0;
        }
    }

    /// <summary>
    /// A first press builds the pause menu and queues pauseRequest; Update applies it later. Only
    /// when the game is already paused and the menu reports Continuing does this clear Paused.
    /// </summary>
    public void Pause()
    {
        if (!Paused && !pauseRequest)
        {
            BasicLevelSelect.PauseMenu.BuildMenu();
            pauseRequest = true;
        }
        if (Paused && BasicLevelSelect.Continuing)
        {
            Paused = false;
        }
    }
    #region Notifications
    /// <summary>
    /// Runs every frame. notifier ramps 0.1 per frame, so a panel opens or closes in 10 frames. A
    /// notification survives only after the level has ended, and any input after the camera's end
    /// trigger dismisses it.
    /// </summary>
    public void NotificationStuff()
    {
        if (Notifying && !LevelEnded)
        {
            Notifying = false;
        }
        if (Notifying)
        {
            notifier = Mathf.Clamp01(notifier + (0.1f));
            if (Runput.ANY && camera.endTriggered)
            {
                Notifying = false;
                score.NotificationEnd.Play();
            }
        }
        else
        {
            notifier = Mathf.Clamp01(notifier - 0.1f);
        }
        if (notifier > 0)
        {

            ColorPalette.Desaturate(notifier);
            ColorPalette.Multiply(new Color(0.8941176470588236f, 0f, 0.34901960784313724f) * notifier);
            if (!NotificationBox.gameObject.activeInHierarchy) NotificationBox.gameObject.SetActive(true);
            // Texts stay hidden until the panel is fully open, so they never show inside a
            // half-grown box.
            foreach (var item in NotificationBox.GetComponentsInChildren<Text>())
            {
                item.enabled = !(notifier < 1);
            }
            if (MenuCam.Mode != GameMode.Trial)
            {
                // Outside trial mode the box grows from the centre to span 0.25–0.75 of the width.
                // In trial mode it first widens to 275 and then grows in height from 30 to 115:
                // notifier 0.5 gives 275×30 and notifier 1 gives 275×115.
                float s = 1 / 4f;
                NotificationBox.anchorMin = new Vector2(0.5f - s * notifier, 0.5f);
                NotificationBox.anchorMax = new Vector2(0.5f + s * notifier, 0.5f);
            }
            else NotificationBox.sizeDelta = new Vector2(275 * Mathf.Clamp01(notifier * 2), 30 + 85 * Mathf.Clamp01(notifier * 2 - 1));

        }
        else if (NotificationBox.gameObject.activeInHierarchy)
        {
            NotificationBox.gameObject.SetActive(false);
        }
    }
    public void NotifyPlayer()
    {
        Notifying = true;
        score.NotificationStart.Play();
    }
    #endregion
    #region GooglePlayApiShit
    /// <summary>
    /// Does nothing unless the local user is signed in. Otherwise it reports the achievement at
    /// 100% progress. The key must be in play_ids.
    /// </summary>
    public void SetAchievement(string achievment)
    {
        if (Social.localUser.authenticated)
            Social.ReportProgress(play_ids[achievment], 100d, delegate (bool b) { Debug.Log("Reported Achievement " + achievment); });
    }
    #endregion
    #region Update
    void Update()
    {
        // Uses the shield sprite only in Basic mode with both hearts while alive. It sets the
        // shared material, so every renderer using that material sees the change.
        spriterenderer.sharedMaterial.SetTexture("_Indexed",
                                                 (MenuCam.Mode == GameMode.Basic && Hearts > 1 && !dead)
                                                 ? shieldSprite
                                                 : regularSprite);
        #region Vsync
        // Frame-rate probe: while unpaused, frame 1 records the time and frame 121 (60 × 2 + 1)
        // checks it. Under 1.8 seconds means vsync is not holding 60, so vsync is turned off and
        // 60 fps is set. For example, a 144 Hz display takes about 0.83 seconds. Pausing restarts
        // the count.
        if (Paused)
        {
            frameCount = 0;
        }
        else if (!vsyncoverride)
        {
            if (frameCount == 1)
            {
                startTime = Time.unscaledTime;
            }
            else if (frameCount == Mathf.FloorToInt(60 * SampleTime) + 1)
            {
                Debug.Log("Time: " + (Time.unscaledTime - startTime) + ", Threshold: " + (SampleTime - Tolerance * SampleTime));
                if (Time.unscaledTime - startTime < SampleTime - Tolerance * SampleTime)
                {
                    Debug.Log("Overriding VSync because we're running too fast");
                    Settings.VSync = 0;
                    Settings.VSyncOverride = true;
                    vsyncoverride = true;
                    Application.targetFrameRate = 60;
                }
            }
            frameCount++;
        }
        #endregion
        // Mixer levels are re-read from Settings every frame, so option changes apply at once.
        mixer.SetFloat("SoundVol", Settings.Sound);
        mixer.SetFloat("MusicVol", Settings.Music);
        mixer.SetFloat("TransitionSoundVol", Settings.Sound);
        if (Splash.Instance != null)
        {
            if (!Bubbles.isPlaying) Bubbles.Play();
            // Underwater, 15% of frames emit an extra bubble.
            if (UnityEngine.Random.value > 0.85f && flip)
            {
                Bubbles.Emit(1);

            }
        }
        if (camera.locked)
        {
            // The hum grows steeply with the vertical gap between player and camera, scaled to 10
            // units: 5 units gives 0.5^3.5 ≈ 0.088 of phmod.
            var a = Mathf.Clamp01(Mathf.Abs(transform.position.y - camera.transform.position.y) / 10);
            phmod = Mathf.SmoothDamp(phmod, (talky.State == Talky.TalkyState.None && !Notifying) ? 1 : 0, ref phvel, 0.5f);
            portalhum.volume = Mathf.Pow(a, 3.5f) * phmod;
        }
        // Rebuilds the base palette from the palette POIs first; every colour operation after this
        // layers on top of it.
        SetPalette(camera.levelPoint);
        var s = Mathf.Sin(Time.time * 6);
        var myColor = new HSBColor();
        // Hue advances 0.1 per frame alive (a cycle every 10 frames) and 0.2 when dead. Brightness
        // pulses between 0.3 and 1.0 with sin(6t).
        hue += dead ? 0.2f : 0.1f;
        hue %= 1;
        myColor.h = hue;
        myColor.b = dead ? 1 : ((s) * 0.35f + 0.65f);
        myColor.s = dead ? 1 : 0.4f;
        myColor.a = 1;
        ColorPalette.Set(myColor.ToColor(), 1);
        // While the shield is held, palette slots 61–63 pulse toward the player colour and black
        // with a weight swinging from -0.25 to 0.75.
        if (!dead && Hearts > 1)
        {
            ColorPalette.Lerp(myColor.ToColor(), s * 0.5f + 0.25f, 63);
            ColorPalette.Lerp(myColor.ToColor(), s * 0.5f + 0.25f, 62);
            ColorPalette.Lerp(Color.black, s * 0.5f + 0.25f, 61);
        }
        myColor.h = (myColor.h + 0.2f) % 1;
        ColorPalette.Set(myColor.ToColor(), 2);
        myColor.h = (myColor.h + 0.2f) % 1;
        ColorPalette.Set(myColor.ToColor(), 3);
        // The three sampled colours rotate through slots 4, 7 and 8, moving one place every 3
        // frames; slots 5 and 6 step through the rainbow arrays each frame.
        var colors = new Color[] { ColorPalette.Sample(4), ColorPalette.Sample(7), ColorPalette.Sample(8) };
        ColorPalette.Set(colors[(frame / 3) % 3], 4);
        ColorPalette.Set(colors[(frame / 3 + 1) % 3], 7);
        ColorPalette.Set(colors[(frame / 3 + 2) % 3], 8);
        ColorPalette.Set(BulletRainbow[frame % BulletRainbow.Length], 5);
        ColorPalette.Set(ExplosionRainbow[frame % ExplosionRainbow.Length], 6);
        // Once the camera's end trigger fires and nothing is paused or notifying, Talky advances
        // exactly once per level, guarded by nexted. Trial mode first adds this level's coins and
        // deaths to the run totals.
        if (!nexted && !Notifying && camera.endTriggered && !pauseRequest && !Paused)
        {
            if (MenuCam.Mode == GameMode.Trial)
            {
                TotalCoins += BankedPoints;
                TotalDeaths += LevelDeaths;
            }
            talky.Next();
            nexted = true;
        }
        NotificationStuff();
        // During the end-of-world load, time and DeltaTime stop and the rest of the frame is
        // skipped, including movement and palette effects.
        if (talky.State == Talky.TalkyState.EndWorld && talky.loadT > 1)
        {
            Time.timeScale = 0;
            DeltaTime = 0;
            return;
        }
        Center = transform.position;
        // The first Update shows the score tally once; this needs talky and score, which Init has
        // set.
        if (!scoreset)
        {
            scoreset = true;
            ResetPoints();
        }
        if (Runput.PAUSE && !Paused) Pause();
        // A queued pause takes effect only outside dialogue and notifications. The current
        // low-pass cutoff is saved so the pause fade can blend from it.
        if (pauseRequest && talky.State == Talky.TalkyState.None && !Notifying)
        {
            Paused = true;
            pauseRequest = false;
            mixer.GetFloat("Cutoff", out oldcut);
            BasicLevelSelect.PauseMenu.BuildMenu();
            jumpsound.Play();
        }
        // A paused but dead player keeps time running, so the death rewind finishes under the
        // pause screen.
        var screendebounce = Paused && !dead;

        Time.timeScale = screendebounce ? 0 : 1;
        DeltaTime = screendebounce ? 0 : NormalDeltaTime;
        if (Paused)
        {
            Pausing += ScreenRate;
        }
        else
        {
            Pausing = 0;
        }
        if (!screendebounce)
        {
            // Invincibility decays here. The sprite shows damage while it lasts and draws on the
            // overlay layer for the first half, from 1 down to 0.5, which is 20 frames.
            invincible = Mathf.Max(invincible - ScreenRate * 1.5f, 0);
            if (!dead)
            {
                spriterenderer.material.SetFloat("_Damage", invincible > 0 ? 1f : 0);
                spriterenderer.sortingLayerName = invincible > 0.5f ? "Overlay" : "Rungun";
            }
            if (Runput.RESTART && !camera.endTriggered && talky.State == Talky.TalkyState.None && !Notifying) Restart();
            animator.SetBool("dead", dead);
            #region Run
            if (dead)
            {
                ResetLevel();
            }

            else
            {
                frame++;

                // frame stays 0 while the forward speed is zero.
                if (hvel == 0) frame = 0;
                DeltaTime = NormalDeltaTime;
                electricity.emissionRate = (1 - corporeal)*40;
                warpEnergy.emissionRate = EnergyBlobRate * MaxEnergyBlobParticles*(camera.locked?1:0);
                // The warp glow drains over EnergyBlobLength seconds at 60 frames per second: from
                // 1, a length of 1 empties it in 60 frames.
                EnergyBlobRate -= 1F / (EnergyBlobLength * 60);
                EnergyBlobRate = Mathf.Clamp01(EnergyBlobRate);
                // Blinks every other frame while invincible.
                spriterenderer.enabled = dead || (invincible > 0 ? frame % 2 == 0 : true);
                KeepPace();
                GunLoop();
                // Quadratic drag opposing vertical motion: vel.y = 40 loses 40² × 0.0013 = 2.08
                // this frame, and vel.y = -20 gains 0.52.
                var drag = vel.y * vel.y * yfriction * Mathf.Sign(vel.y);
                vel.y -= drag;
                if (!frozen) Move();
                // Records a breadcrumb once the player is more than √5 ≈ 2.24 units from the last
                // one; the death rewind walks these back.
                if (Vector3.SqrMagnitude(points[checkframe] - transform.position) > 5)
                {
                    checkframe++;
                    points[checkframe] = transform.position;
                }
                var next = 0;
                var offset = Centerer.localPosition;
                // next becomes the first checkpoint at or beyond the camera point plus the
                // Centerer offset, so activeCheck is the last one already passed. Only a forward
                // step snaps the camera's x onto that checkpoint.
                while (next < checkpoints.Count && checkpoints[next].gameObject.transform.position.x < camera.levelPoint.x + (offset.x))
                {
                    next++;
                }
                var oldactive = activeCheck;
                activeCheck = Mathf.Max(next - 1, 0);
                if (activeCheck > oldactive)
                {
                    var checkpoint = checkpoints[activeCheck];
                    camera.levelPoint.x = checkpoint.transform.position.x - offset.x;
                    frame = 0;
                }
                var pnext = 0;
                while (pnext < checkpoints.Count && checkpoints[pnext].gameObject.transform.position.x < transform.position.x)
                {
                    pnext++;
                }
                var oldpactive = playerCheck;
                // The player's checkpoint is the last one behind it, never ahead of the camera's.
                playerCheck = Mathf.Min(Mathf.Max(pnext - 1, 0), activeCheck);
                // Passing a checkpoint banks the current coins and sets the rewind floor; the
                // first pass also sets firstCheckFrame for Restart. The !LevelEnded guard makes
                // the completion block below run once.
                if (playerCheck > oldpactive && !LevelEnded)
                {
                    lastcheckframe = checkframe;
                    if (firstCheckFrame == 0) firstCheckFrame = checkframe;
                    BankedPoints += CurrentPoints;
                    CurrentPoints = 0;
                    frame = 0;
                    EndLevelPoint = new Vector3(camera.levelPoint.x + hvel * SmoothCam.endtime, Center.y);
                    // Reaching the final checkpoint completes the level. Counts of beaten, fully
                    // collected and perfect levels are taken before and after GameState.Update, so
                    // a milestone fires only on the completion that crosses it.
                    if (playerCheck >= checkpoints.Count - 1)
                    {
                        var beforeUnlocks = Talky.UnlockedWorlds();

                        var finisheds = talky.Levels.Take(40).Where(l => GameState.Instance.CoinCount(l.FullName) >= l.TotalCoins).Count();

                        var beforesPerfects = talky.Levels.Where(l => GameState.Instance.CoinCount(l.FullName) >= l.TotalCoins && GameState.Instance.CompletionLevel(l) == Completion.Full).Count();
                        // Computed before GameState.Update, while the level still counts as
                        // unbeaten.
                        Talky.CreditsOverride = talky.Current.FullName == "Lava/TheEnd" && !GameState.Instance.Beaten(talky.Current.FullName);
                        var beatens = talky.Levels.Take(40).Where(l => GameState.Instance.Beaten(l, false)).Count();
                        GameState.Instance.Update(talky.Current, BankedPoints, LostShield);
                        var newbeatens = talky.Levels.Take(40).Where(l => GameState.Instance.Beaten(l, false)).Count();
                        var newFinisheds = talky.Levels.Take(40).Where(l => GameState.Instance.CoinCount(l.FullName) >= l.TotalCoins).Count();
                        var newPerfects = talky.Levels.Where(l => GameState.Instance.CoinCount(l.FullName) >= l.TotalCoins && GameState.Instance.CompletionLevel(l) == Completion.Full).Count();

                        var afterUnlocks = Talky.UnlockedWorlds();
                        // The first world present after the update but not before it, or null when
                        // nothing new unlocked.
                        var newUnlock = afterUnlocks.Except(beforeUnlocks).FirstOrDefault();

                        // Trial scoring: 200 per coin and -100 per death. For example, 30 coins
                        // and 4 deaths give 6000 − 400 = 5600.
                        var pointsPerAtomik = 200;
                        var pointsPerDeath = -100;
                        var marathonMode = false;
                        if (MenuCam.Mode == GameMode.Trial)
                        {
                            var coins = TotalCoins + BankedPoints;
                            var deaths = TotalDeaths + LevelDeaths;
                            var newScore = coins * pointsPerAtomik + deaths * pointsPerDeath;
                            var levelScore = BankedPoints * pointsPerAtomik + LevelDeaths * pointsPerDeath;
                            // Index 39, the 40th level, ends a marathon. Totals for the whole run
                            // are shown, and the score is reported and stored. prevHigh is read
                            // before SetScore, so the title compares against the old best.
                            if (talky.IndexOf(talky.Current) == 39)
                            {
                                marathonMode = true;
                                var prevHigh = GameState.Instance.GetScore(talky.Current.WorldName);
                                if (Social.localUser.authenticated)
                                    Social.ReportScore(newScore, GoogleBoards[talky.Current.WorldName], delegate (bool a) { Debug.Log("Score set: " + a); });
                                GameState.Instance.SetScore(talky.Current.WorldName, newScore);
                                score.AtomikScore.text = "<color=#7DFFA8FF>" + (coins) + "</color>" + " × " + pointsPerAtomik + " = " + (coins * pointsPerAtomik);
                                score.DeathScore.text = "<color=#7DFFA8FF>" + (deaths) + "</color>" + " × " + pointsPerDeath + " = " + (deaths * pointsPerDeath);
                                score.AtomikLabel.text = ScriptLocalization.Misc.TrialTotalAtomiks.ToUpper();
                                score.DeathLabel.text = ScriptLocalization.Misc.TrialTotalDeaths.ToUpper();
                                score.LevelScore.text = ScriptLocalization.Misc.TotalScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", newScore) + "</color>";
                                score.TotalScore.text = ScriptLocalization.Misc.HighScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", GameState.Instance.GetScore(talky.Current.WorldName)) + "</color>";
                                score.TrialBoxTitle.text = (newScore > prevHigh ? ScriptLocalization.Misc.NewHighScore : ScriptLocalization.Misc.MarathonEnd).ToUpper();
                            }
                            else
                            {
                                score.AtomikScore.text = "<color=#7DFFA8FF>" + (BankedPoints) + "</color>" + " × " + pointsPerAtomik + " = " + (BankedPoints * pointsPerAtomik);
                                score.DeathScore.text = "<color=#7DFFA8FF>" + (LevelDeaths) + "</color>" + " × " + pointsPerDeath + " = " + (LevelDeaths * pointsPerDeath);
                                score.AtomikLabel.text = ScriptLocalization.Misc.TrialAtomiks.ToUpper();
                                score.DeathLabel.text = ScriptLocalization.Misc.TrialDeaths.ToUpper();
                                score.LevelScore.text = ScriptLocalization.Misc.LevelScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", levelScore) + "</color>";
                                score.TotalScore.text = ScriptLocalization.Misc.TotalScore.ToUpper() + " <color=#7DFFA8FF>" + string.Format("{0:N0}", newScore) + "</color>";
                                score.TrialBoxTitle.text = ScriptLocalization.Misc.LevelComplete.ToUpper();
                            }
                            // Every trial label is reshaped for Arabic after it has been fully
                            // assembled, including the numbers.
                            if (ar)
                            {
                                score.AtomikScore.text = ArabicFixer.Fix(score.AtomikScore.text);
                                score.DeathScore.text = ArabicFixer.Fix(score.DeathScore.text);
                                score.AtomikLabel.text = ArabicFixer.Fix(score.AtomikLabel.text);
                                score.DeathLabel.text = ArabicFixer.Fix(score.DeathLabel.text);
                                score.LevelScore.text = ArabicFixer.Fix(score.LevelScore.text);
                                score.TotalScore.text = ArabicFixer.Fix(score.TotalScore.text);
                                score.TrialBoxTitle.text = ArabicFixer.Fix(score.TrialBoxTitle.text);
                            }
                            NotifyPlayer();
                        }

                        // Achievement checks are skipped while GameState is Unlocked.
                        // FinishedWorlds indices 0–2 are set by each world's final level, and
                        // COMPLETE_ATOMIKS needs all three.
                        if (!GameState.Instance.Unlocked)
                        {
                            if (talky.Current.FullName == "Lava/Omegaton")
                            {
                                MenuCam.FinishedWorlds[2] = true;
                            }
                            if (talky.Current.FullName == "Lunar/OmegaBase")
                            {
                                MenuCam.FinishedWorlds[1] = true;
                            }
                            if (talky.Current.FullName == "Funtown/Omegalith")
                            {
                                MenuCam.FinishedWorlds[0] = true;

                            }
                            if (MenuCam.FinishedWorlds.All(i => i))
                            {
                                SetAchievement("COMPLETE_ATOMIKS");
                            }
                            if (talky.Current.FullName == "Funtown/StomachII" && !SawDislodged)
                            {
                                SetAchievement("PACIFIST_FUNTOWN");
                            }
                            if (talky.Current.FullName == "Lunar/TargetLocked" && !ShipKilled)
                            {
                                SetAchievement("PACIFIST_LUNAR");
                            }
                            if (talky.Current.FullName == "Lava/Gridiron" && !ShipKilled)
                            {
                                SetAchievement("PACIFIST_LAVA");
                            }
                            if (talky.Current.FullName == "Funtown/PewPewPew" && TurretsKilled >= 5)
                            {
                                SetAchievement("DESTROYER");
                            }
                            if (talky.Current.FullName == "Lava/FootballRacetrack" && FarSaw > GoalPost)
                            {
                                SetAchievement("GOAL");
                            }
                            // BEAT fires only on the completion that brings the beaten count among
                            // the first 40 levels to exactly 40. COMPLETE counts perfect levels
                            // across all levels and needs 41.
                            if (newbeatens > beatens && newbeatens == 40)
                            {
                                SetAchievement("BEAT_" + talky.WorldName.ToUpper());
                            }
                            if (newPerfects > beforesPerfects && newPerfects == 41)
                            {
                                SetAchievement("COMPLETE_" + talky.WorldName.ToUpper());
                            }
                            if (marathonMode)
                            {
                                SetAchievement("MARATHON_" + talky.WorldName.ToUpper());
                            }
                            if (onlyshoot)
                            {
                                SetAchievement("ONLY_SHOOT");
                            }
                            if (talky.Current.FullName == "Funtown/Omegalith")
                            {
                                SetAchievement("BONUS_FUNTOWN");
                            }
                            if (talky.Current.FullName == "Lunar/OmegaBase")
                            {
                                SetAchievement("BONUS_LUNAR");
                            }
                            if (talky.Current.FullName == "Lava/Omegaton")
                            {
                                SetAchievement("BONUS_LAVA");
                            }
                            int deaths = 0;
                            int atomiks = 0;
                            GameState.Instance.Stats(ref deaths, ref atomiks);
                        }

                        // Demo builds never record a newly unlocked world.
                        if (newUnlock != null && !MenuCam.Demo)
                        {
                            MenuCam.NewUnlock = newUnlock;
                        }
                        // Outside trial mode and the credits, one message shows, in priority
                        // order: marathon unlocked (only with leaderboards enabled), then the
                        // all-coins bonus level, then a new world. OmegaOverride is set for the
                        // all-coins milestone whichever message wins.
                        if (MenuCam.Mode != GameMode.Trial && !Talky.CreditsOverride)
                        {
                            if (newFinisheds > finisheds && newFinisheds == 40)
                            {
                                Talky.OmegaOverride = true;
                            }

                            if (newbeatens > beatens && newbeatens == 40 && MenuCam.Leaderboards)
                            {
                                score.WorldMessage.text = ScriptLocalization.Misc.MarathonUnlocked.ToUpper();
                                score.NotificationTitle.text = ScriptLocalization.Misc.NewModeUnlocked.ToUpper();

                                if (ar)
                                {
                                    score.WorldMessage.text = ArabicFixer.Fix(score.WorldMessage.text);
                                    score.NotificationTitle.text = ArabicFixer.Fix(score.NotificationTitle.text);
                                }

                                NotifyPlayer();

                            }
                            else if (newFinisheds > finisheds && newFinisheds == 40)
                            {
                                score.WorldMessage.text = ScriptLocalization.Misc.OmegaLevelUnlockText;
                                score.NotificationTitle.text = ScriptLocalization.Misc.OmegaLevelUnlocked;

                                if (ar)
                                {
                                    score.WorldMessage.text = ArabicFixer.Fix(score.WorldMessage.text);
                                    score.NotificationTitle.text = ArabicFixer.Fix(score.NotificationTitle.text);
                                }

                                NotifyPlayer();
                            }
                            else if (beforeUnlocks.Length != afterUnlocks.Length && !MenuCam.Demo)
                            {
                                score.WorldMessage.text = (string.Format(ScriptLocalization.Misc.WorldUnlock, Talky.WorldTitles[newUnlock])
                                                           + "\n\n" + ScriptLocalization.Misc.ViaMenu).ToUpper();
                                score.NotificationTitle.text = ScriptLocalization.Misc.NewWorldUnlocked.ToUpper();
                                if (ar)
                                {
                                    score.WorldMessage.text = ArabicFixer.Fix(score.WorldMessage.text);
                                    score.NotificationTitle.text = ArabicFixer.Fix(score.NotificationTitle.text);
                                }
                                NotifyPlayer();
                            }

                        }
                        if (talky.Current != null)
                        {
                            // Analytics are sent only in builds, unless TestAnalyticsInEditor is
                            // set.
                            if (!Application.isEditor || TestAnalyticsInEditor)
                            {
                                Analytics.CustomEvent("completed", new Dictionary<string, object>
                                {
                                      { "level", talky.CurrentName },
                                      { "attempts", DeathCount },
                                      { "duration", Time.time-StartTime },
                                      { "collected", BankedPoints },
                                      { "mode",MenuCam.Mode.ToString() }
                                });
                            }
                        }
                        // Marks the level as finished. This also stops KeepPace from killing and
                        // Die from accepting real deaths.
                        LevelEnded = true;
                        endFrame = frame;
                    }

                }
                // The orange flash fades over 30 frames from full.
                FlashAmmount = Mathf.Clamp01(FlashAmmount - 1F / 30);
                var fl = new Color(1, 0.333333f, 0.0666666f);
                ColorPalette.Shift(Mathf.Clamp01(FlashAmmount));
                if (camera.locked)
                {
                    // The warp glow tints the palette green, adding an extra boost once
                    // EnergyBlobRate passes 0.5.
                    ColorPalette.Multiply(Color.LerpUnclamped(Color.white, new Color(1, 1.5f, 1), EnergyBlobRate));
                    ColorPalette.Add(new Color(0.6980392156862745f, 0.8745098039215686f, 0f) * Mathf.Clamp01((EnergyBlobRate - 0.5F) / 0.5F) * 0.4f);
                }
                ColorPalette.Add(Color.red * invincible);
                ColorPalette.Add(fl * FlashAmmount);
            }
            #endregion
        }
        // The pause screen desaturates and tints toward a violet whose hue wobbles ±20°, reaching
        // full effect after 0.3 seconds (18 frames). The low-pass cutoff blends from its saved
        // value to 1000.
        if (Paused)
        {
            var p = Mathf.Clamp01(Pausing / 0.30f);
            ColorPalette.Desaturate(p);
            var bgcol = new HSBColor(new Color(0.3137255f, 0.0000f, 1.0000f));
            bgcol.h = (bgcol.h + Mathf.Sin(Pausing) * 20f / 360) % 1;
            // lockfail drains at 3 per second, so a full red flash fades in 20 frames.
            lockfail = Mathf.Clamp01(lockfail - ScreenRate * 3);
            ColorPalette.Multiply(Color.Lerp(Color.white, bgcol.ToColor(), p));
            ColorPalette.Add(Color.red * lockfail * 0.5f);
            mixer.SetFloat("Cutoff", Mathf.Lerp(oldcut, 1000f, p));
        }
        else
        {
            lockfail = 0;
        }

    }
    #endregion
    private int flow;
    public AudioSource Electrify;
    /// <summary>
    /// Discards coins not yet banked and shows the banked total against the level's coin count.
    /// </summary>
    public void ResetPoints()
    {
        CurrentPoints = 0;
        var current = talky.Current;
        if (current != null)
        {
            score.SetValue(BankedPoints + CurrentPoints, current.TotalCoins);
        }
    }
    /// <summary>
    /// Counts one coin and returns true once banked plus current reaches the level total. For
    /// example, 9 banked, 1 current and a total of 10 play the final-coin sound, and every later
    /// coin also returns true.
    /// </summary>
    public bool AddPoint()
    {
        CurrentPoints++;
        var current = talky.Current;
        if (current != null)
        {
            score.SetValue(BankedPoints + CurrentPoints, current.TotalCoins);
            if (BankedPoints + CurrentPoints >= current.TotalCoins)
            {
                FinalCoin.pitch = ParticleCollision.pitch;
                FinalCoin.Play();
                ParticleCollision.finalCoin = true;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Blends between the palette POIs around the camera. With none ahead, both ends are the last
    /// one and f is 0. For example, POIs at x = 100 and x = 200 with the camera at 150 give f =
    /// 0.5. The list must not be empty.
    /// </summary>
    public void SetPalette(Vector3 position)
    {
        var i = 0;
        while (i < palettes.Count && palettes[i].gameObject.transform.position.x < position.x)
        {
            i++;
        }
        POI next = palettes[Mathf.Min(palettes.Count - 1, i)], last = palettes[Mathf.Max(0, i - 1)];
        // An average of 10 seconds between strikes gives 1/600 per frame, about one strike every
        // 10 seconds at 60 fps.
        LightningProbability = 1 / (60 * next.AvgSecondsBetweenStrikes);
        var f = (next == last) ? 0f :
        (camera.levelPoint.x - last.gameObject.transform.position.x)
        /
        (next.gameObject.transform.position.x - last.gameObject.transform.position.x);
        ColorPalette.Set(last.Palette, 0);
        // Water colour is sampled from the previous palette before blending, so it does not shift
        // during the transition.
        waterColor = ColorPalette.Sample(9, 0);
        ColorPalette.Blend(next.Palette, f);
    }
    /// <summary>
    /// Forces vel.x so the player rides the camera's level point. When behind, it runs 3 units/s
    /// faster than hvel to catch up. When at or ahead, it picks the exact speed that lands on the
    /// point's next position: 0.1 ahead at 17 units/s and 1/60 s gives (0.283 − 0.1) × 60 = 11.
    /// </summary>
    public void KeepPace()
    {
        var back = camera.levelPoint.x - ScreenEdge;
        var half = camera.levelPoint.x - ScreenEdge / 2;
        var forward = ScreenEdge * 3 / 4;
        var death = camera.levelPoint.x - (ScreenEdge + DeathOffset);
        var velocity = vel.x - hvel;
        var pos = transform.position;
        if (pos.x < camera.levelPoint.x)
        {
            vel.x = hvel + 3;
        }
        else
        {
            vel.x = (camera.levelPoint.x + DeltaTime * hvel - pos.x) / DeltaTime;
        }

        // perc is 0 at the kill line and 1 at the level point. The cutoff is interpolated on a log
        // scale from 800 to 22000 Hz, so perc 0.5 gives about 4195 Hz; invincibility lowers it
        // further.
        var perc = (transform.position.x - death) / (camera.levelPoint.x - death);
        var cutoff = Mathf.Exp(Mathf.Lerp(Mathf.Log(800), Mathf.Log(22000), Mathf.Clamp01(perc-invincible)));
        mixer.SetFloat("Cutoff", cutoff);
        // Underwater audio is filtered at 1800 Hz, easing to 22000 Hz above water within about
        // 0.05 seconds.
        wcut = Mathf.SmoothDamp(wcut, flip ? 0 : 1, ref wvel, 0.05f);
        var wateroff = Mathf.Exp(Mathf.Lerp(Mathf.Log(1800), Mathf.Log(22000), wcut));
        mixer.SetFloat("WaterCutoff", wateroff);
        // Falling behind the kill line, ScreenEdge + DeathOffset behind the camera (8 units by
        // default), kills unless the level has ended.
        if (transform.position.x < death && !LevelEnded)
        {
            Die(false);
        }
    }
    /// <summary>
    /// Turns the raw buttons into at most one action. When both are held, a newly pressed button
    /// takes over; if neither is newly pressed, last frame's choice stays. For example, while
    /// holding shoot, pressing jump switches to JUMP, and releasing jump returns to GUN.
    /// </summary>
    public void ExclusiveInput()
    {
        var gun = Runput.GUN;
        var jump = Runput.JUMP;
        if (!gun) readyGUN = true;
        if (!jump) readyJUMP = true;
        if (gun && jump)
        {
            if (readyJUMP)
            {
                JUMP = true;
                GUN = false;
                readyJUMP = false;
                changed = true;
            }
            else if (readyGUN)
            {
                GUN = true;
                JUMP = false;
                readyGUN = false;
                changed = true;
            }
        }
        else
        {
            // changed is true when either output differs from last frame while something is held.
            // Both ready flags end false for any held button and true once it is released.
            changed = (GUN != gun || JUMP != jump) && (gun || jump);
            readyGUN = !(gun && readyGUN);
            if (jump && readyJUMP) readyJUMP = false;
            if (gun && readyGUN) readyGUN = false;
            GUN = gun;
            JUMP = jump;
        }

    }

    public static float Pulse(float phase, float mag)
    {
        // Oscillates around 1 by ±mag with a 2-second period.
        return Mathf.Sin(Time.time * Mathf.PI + phase) * mag + 1;
    }
    [NonSerialized]
    public float lightning;
    float rainbowoffset = 0;

    /// <summary>
    /// Runs after every Update, so screen-wide effects are layered on the palette built this frame
    /// before Apply sends it to the shaders. flow counts every rendered frame, paused ones
    /// included.
    /// </summary>
    void LateUpdate()
    {

        flow++;
        // 1 in normal play; it falls to 0 with screen fades and the pause, and is 0 outright
        // during notifications, blackouts and fade-in.
        var fade = (1 - Mathf.Clamp01(Talky.screenfade)) * (1 - Mathf.Clamp01(Pausing / 0.3F)) * ((Notifying || Talky.blackened || MenuCam.FadeIn > 0) ? 0 : 1);
        #region Whiteout
        float whitescreen = fade;
        if (Talky.blackened)
        {
            ColorPalette.Multiply(Color.black);
            whitescreen = 0;
        }
        // The WHITEN keyword is turned off only at exactly 1, so any partial fade keeps the
        // whitening path active.
        if (whitescreen == 1)
        {
            Shader.DisableKeyword("WHITEN");
        }
        else
        {
            Shader.EnableKeyword("WHITEN");
        }
        Shader.SetGlobalFloat("_Whiten", whitescreen);
        ColorPalette.Add(Color.white * Talky.screenwhite);

        #endregion
        var reverse = 1f;
        #region Screenfade
        // Screen fade phases: from 0 to 1 it desaturates and darkens, from 1 to 1.5 it tints
        // toward the act colour, and from 1.5 to 2 it adds that colour. reverse runs from 1 to 0
        // across 1 to 2; for example, 1.25 gives a half-blended tint scaled by 0.25, and reverse =
        // 0.75.
        if (Talky.screenfade > 0)
        {
            ColorPalette.Desaturate(Mathf.Clamp01(Talky.screenfade));
            var col = talky.ActTint;
            var tint = Color.Lerp(Color.white, col, Mathf.Clamp01((Talky.screenfade - 1) / 0.5f));
            tint *= Mathf.Abs(Talky.screenfade - 1);
            ColorPalette.Multiply(tint);
            ColorPalette.Add(col * 0.5F * Mathf.Clamp01((Talky.screenfade - 1.5F) / 0.5f));
            reverse = 1 - Mathf.Clamp01(Talky.screenfade - 1);
        }
        RenderScreen.OverrideLetterbox = camera.PID.Letterboxed && Talky.screenfade > 1;
        #endregion
        #region Gamma2DScreen
        ColorPalette.Curve(0.1f, flow / 120f);
        #endregion
        #region Lightning
        // Lightning strikes occur only in the Funtown world.
        if (talky.Current != null && talky.Current.WorldName == "Funtown")
        {
            if (UnityEngine.Random.value < LightningProbability)
            {
                lightning = 1;
                boom.PlayOneShot(boom.clip);
            }
        }
        #endregion
        #region WhiteFromDamageandStuff
        // After a respawn the screen starts fully white and fades over 20 frames.
        ColorPalette.Add(Color.white * ((float)whiteflash / fullwhite));
        whiteflash = Mathf.Max(0, whiteflash - 1);
        // Lightning fades by a factor of 1 − 5/60 ≈ 0.917 per frame, halving in about 8 frames. It
        // is cut to zero while dead.
        lightning *= 1 - ScreenRate * 5;
        lightning = dead ? 0 : Mathf.Clamp01(lightning);
        ColorPalette.Add(Color.cyan * 0.3f * lightning + Color.white * MenuCam.FadeIn);
        // Fade-in white drains at 4 per second, clearing in 15 frames.
        MenuCam.FadeIn = Mathf.Clamp01(MenuCam.FadeIn - ScreenRate / 0.25f);
        #endregion
        #region ScreenIndices
        // Death and water levels use screen index 4; other play uses 2. The same index goes to the
        // colour wipe and the rotations below.
        int screen = (dead || Splash.Instance != null) ? 4 : 2;
        ColorPalette.SetIndices(screen);
        #endregion
        #region ColorRotation
        if (dead && DeathHold > 0)
        {
            // During the death freeze the wipe advances from 0 to 1 as DeathHold counts down from
            // 20.
            float a = 1 - Mathf.Clamp01((float)DeathHold / DeathTime);
            var bg = new Color(0xFF / 255f, 0x00 / 255f, 0x64 / 255f);
            ColorPalette.ColorWipe(bg, a, screen);
        }
        else if (Splash.Instance != null)
        {
            ColorPalette.Water(dead ? rainbowoffset : 0, 1 - fade, Color.Lerp(waterColor, Color.white, (float)whiteflash / fullwhite));
        }
        else
        {
            if (dead)
            {
                ColorPalette.RotateSaturated(reverse * (DeathHold > 0 ? 0 : 1), reverse * (DeathHold > 0 ? 0 : rainbowoffset), screen);
            }
            else
            {
                ColorPalette.Rotate(0.2f * reverse, 0f * reverse, screen);
            }
        }
        #endregion
        // Rainbow offset grows 3 per second of simulation time. Die resets it, and it stands still
        // while DeltaTime is 0.
        rainbowoffset += DeltaTime * 3;
        Shader.SetGlobalFloat("_FRAME", flow);
        ColorPalette.Apply();
    }
    public string Unlocked { get; set; }
}
