using I2.Loc;
using InControl;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The pause menu: the current world's levels by act with their stats, and on desktop the settings
/// rows. MobileLevelSelect replaces the input handling and the settings with touch and toggles.
/// </summary>
public class BasicLevelSelect : MonoBehaviour
{
	public static BasicLevelSelect PauseMenu;
	// True while the menu is open over a running level, so BACK or Dismiss returns to it.
	public static bool Continuing;

	// Shown only while paused; this behaviour sits outside it so it keeps running.
	public GameObject Panel;
	// Row templates (inactive); clones go under the template's parent: rect.content for the level
	// and header rows, the settings panel for the settings rows.
	public LevelItem levelTemplate;
	public Text headerTemplate;
	public SettingsItem settingTemplate;
	public ScrollRect rect;
	public AudioSource selectSound;
	public Graphic selecttop, selectbottom;
	public Text Message, DeathCount, AtomikCount, LevelText;
	public Color Highlighted, Locked, Basic, Atomiks;
	public float rowheight = 24;

	protected Player player;
	protected int index, num, openLevels;
	protected LevelConvo[] levels;
	protected bool[] beaten;
	protected string[] acts = { "ACT I", "ACT II", "ACT III", "ACT IV", "OMEGA" };
	// The list's rows: two headers (Text) per act, then a LevelItem per level.
	protected List<Component> items;
	protected float menuheight, fullheight;

	static readonly string[] SettingNames = { "SOUND", "MUSIC", "JUMP", "GUN", "RESTART", "EXIT" };
	private SettingsItem[] settings;
	// The selected settings row, -1 while a level is selected.
	private int setting = -1;
	private PlayerAction listening;
	private bool initialized, wasPaused;

	public static string Highlight(string s)
	{
		return "<color=#7DFFA8FF>" + s + "</color>";
	}

	public static string Lookup(string control, bool keyboard = false)
	{
		return control.ToUpper();
	}

	protected static int FromIndex(int i)
	{
		return i + 2 * (i / Talky.actCount + 1);
	}

	protected static bool IsIndex(int row)
	{
		return row % (Talky.actCount + 2) >= 2;
	}

	public void BuildMenu()
	{
		PauseMenu = this;
		Continuing = true;
		player = Player.Get();
		if (!initialized)
		{
			initialized = true;
			Init();
		}
		var talky = player.talky;
		levels = talky.Levels;
		num = levels.Length;
		beaten = levels.Select(l => GameState.Instance.Beaten(l)).ToArray();
		// Act 0 is open; each act opens once actCount - skippable levels of the act before are
		// beaten. The bonus level after the last act is reached through all atomiks
		// (Talky.OmegaOverride), so it also has to be beaten or be the one being played.
		openLevels = Mathf.Min(num, Talky.actCount);
		for (int a = Talky.actCount; a < num; a += Talky.actCount)
		{
			if (beaten.Skip(a - Talky.actCount).Take(Talky.actCount).Count(b => b) < Talky.actCount - Talky.skippable) break;
			if (num - a < Talky.actCount && !beaten[a] && levels[a] != talky.Current) break;
			openLevels = Mathf.Min(num, a + Talky.actCount);
		}
		if (MenuCam.Demo) openLevels = Mathf.Min(openLevels, MenuCam.DemoLevels);
		if (items == null)
		{
			items = new List<Component>();
			for (int i = 0; i < num; i++)
			{
				if (i % Talky.actCount == 0)
				{
					items.Add(Row(headerTemplate));
					((Text)items.Last()).text = acts[i / Talky.actCount];
					items.Add(Row(headerTemplate));
					((Text)items.Last()).text = string.Empty;
				}
				items.Add(Row(levelTemplate));
			}
		}
		// The content holds the rows and half a view above the first and below the last, so each row
		// can sit mid-view and one row of scroll is 1 / (items.Count - 1) of the range. With
		// menuheight equal to it, MobileLevelSelect's position-to-row maths inverts its snap.
		fullheight = menuheight = (items.Count - 1) * rowheight + ((RectTransform)rect.transform).sizeDelta.y;
		rect.content.sizeDelta = new Vector2(rect.content.sizeDelta.x, fullheight);
		index = Mathf.Max(0, talky.IndexOf(talky.Current));
		setting = -1;
		rect.verticalNormalizedPosition = 1 - (float)FromIndex(index) / (items.Count - 1);
		LayoutMenu();
		CreateMenu();
	}

	T Row<T>(T template) where T : Component
	{
		var row = Instantiate(template);
		row.transform.SetParent(template.transform.parent, false);
		row.gameObject.SetActive(true);
		return row;
	}

	public virtual void Init()
	{
	}

	protected virtual void LayoutMenu()
	{
		var top = (fullheight - (items.Count - 1) * rowheight) / 2;
		for (int r = 0; r < items.Count; r++)
			items[r].transform.localPosition = new Vector3(0, -top - r * rowheight, 0);
	}

	protected virtual void CreateMenu()
	{
		if (settings != null) return;
		settings = new SettingsItem[SettingNames.Length];
		for (int i = 0; i < settings.Length; i++)
		{
			settings[i] = Row(settingTemplate);
			settings[i].Label.text = SettingNames[i];
			settings[i].transform.localPosition = new Vector3(0, -i * rowheight, 0);
		}
	}

	// After every Update: the key press that opened the menu is not acted on, and an unpause
	// done here is not undone by the same key in Player.Update.
	void LateUpdate()
	{
		var open = Player.Paused && wasPaused;
		wasPaused = Player.Paused;
		if (open) UpdateMenu();
		Panel.SetActive(open && Player.Paused);
	}

	protected void UpdateItems(bool mobile)
	{
		for (int i = 0; i < num; i++)
		{
			var item = (LevelItem)items[FromIndex(i)];
			var level = levels[i];
			var name = level.FullName.Substring(level.FullName.IndexOf('/') + 1);
			item.levelname.text = !mobile && i == index && setting < 0 ? Highlight(name) : name;
			item.levelname.color = i < openLevels ? Basic : Locked;
			item.current.enabled = level == player.talky.Current;
			item.progress.fillAmount = (float)GameState.Instance.CoinCount(level) / Mathf.Max(1, level.TotalCoins);
			item.shield.enabled = beaten[i] && GameState.Instance.CompletionLevel(level) == Completion.Shield;
		}
	}

	// The selected level's texts (the same as MobileLevelSelect shows).
	void UpdateTexts()
	{
		selecttop.color = selectbottom.color = index < openLevels ? Highlighted : Locked;
		var level = levels[index];
		string message = string.Empty, deaths = string.Empty, atomiks = string.Empty;
		var color = Basic;
		if (MenuCam.Mode == GameMode.Trial)
		{
			message = ScriptLocalization.PauseMenu.NoSelectTrial;
		}
		else if (index < openLevels)
		{
			deaths = string.Format(ScriptLocalization.PauseMenu.Deaths, GameState.Instance.DeathCount(level));
			var coins = GameState.Instance.CoinCount(level);
			atomiks = beaten[index] ? string.Format(ScriptLocalization.PauseMenu.Atomiks, coins + "/" + level.TotalCoins) : ScriptLocalization.PauseMenu.Incomplete;
			if (beaten[index] && coins > 0) color = Atomiks;
		}
		else if (index >= MenuCam.DemoLevels && MenuCam.Demo)
		{
			message = ScriptLocalization.Demo.LockedLevel;
		}
		else
		{
			message = string.Format(ScriptLocalization.PauseMenu.Locked, (Talky.actCount - Talky.skippable) + "/" + Talky.actCount, acts[Mathf.Max(0, index / Talky.actCount - 1)]);
		}
		Message.text = message;
		DeathCount.text = deaths;
		AtomikCount.text = atomiks;
		AtomikCount.color = color;
		LevelText.text = ScriptLocalization.PauseMenu.Select;
	}

	PlayerAction Action(int row)
	{
		return row == 2 ? player.bindings.Jump : row == 3 ? player.bindings.Gun : player.bindings.Restart;
	}

	protected virtual void UpdateMenu()
	{
		UpdateItems(false);
		UpdateTexts();
		for (int i = 0; i < settings.Length; i++)
		{
			settings[i].Label.text = i == setting ? Highlight(SettingNames[i]) : SettingNames[i];
			settings[i].Setting.text = i == 0 ? Settings.SoundVol.ToString() : i == 1 ? Settings.MusicVol.ToString() : i == 5 ? string.Empty
				: Action(i) == listening ? "PRESS A KEY" : Action(i).Bindings.Select(b => b.Name).FirstOrDefault();
		}
		rect.verticalNormalizedPosition = 1 - (float)FromIndex(index) / (items.Count - 1);
		// The menu keys wait while a key is being bound, and on the frame the binding ends.
		if (listening != null)
		{
			if (!listening.IsListeningForBinding) listening = null;
			return;
		}
		if (Runput.UP || Runput.DOWN)
		{
			var row = Mathf.Clamp((setting < 0 ? index : num + setting) + (Runput.DOWN ? 1 : -1), 0, num + settings.Length - 1);
			if (row < num)
			{
				index = row;
				setting = -1;
			}
			else setting = row - num;
			selectSound.Play();
		}
		var change = (Runput.RIGHT ? 1 : 0) - (Runput.LEFT ? 1 : 0);
		if (setting < 0)
		{
			if (Runput.SELECT) Load();
		}
		else if (setting < 2)
		{
			if (change != 0)
			{
				if (setting == 0) Settings.SoundVol = Mathf.Clamp(Settings.SoundVol + change, 0, 4);
				else Settings.MusicVol = Mathf.Clamp(Settings.MusicVol + change, 0, 4);
				Settings.Apply();
				selectSound.Play();
			}
		}
		else if (Runput.SELECT)
		{
			if (setting == 5)
			{
				Menu();
				return;
			}
			listening = Action(setting);
			listening.ListenForBinding();
		}
		if (Runput.BACK || Runput.PAUSE) player.Pause();
	}

	/// <summary>
	/// Plays the selected level, unless it is locked or a marathon runs (the paused screen flashes
	/// red instead).
	/// </summary>
	public void Load()
	{
		if (index >= openLevels || MenuCam.Mode == GameMode.Trial)
		{
			Player.lockfail = 1;
			return;
		}
		var level = levels[index];
		GameState.Instance.SetCurrent(level, false);
		Player.CurrentGun = level.Gun;
		Player.Paused = false;
		SceneManager.LoadScene(level.FullName);
	}

	public void Menu()
	{
		Player.Paused = false;
		Time.timeScale = 1;
		Destroy(player.talky.gameObject);
		SceneManager.LoadScene("Menu");
	}
}
