/*
 * Drives the mobile pause and level-select menu. It wires the sound and music toggles, fills the
 * info texts for the selected level, and on each UpdateMenu call turns the scroll position into a
 * selected index. Touches are tracked across frames to tell a tap, which loads the level, from a
 * drag. Once scrolling slows and no finger is down, the list eases onto the selected row. Flipping
 * sound and music alternately sixteen times, starting with sound, unlocks every level through
 * GameState and rebuilds the menu.
 */
using I2.Loc;
using Rewired;
using Smooth;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MobileLevelSelect : BasicLevelSelect
{
	/// <summary>
	/// UnlockCount counts alternating toggle changes, and LastSound records whether the last change
	/// was to the sound toggle.
	/// </summary>
	private int UnlockCount;
	private bool LastSound;
	public Toggle SoundToggle;
	public Toggle MusicToggle;
	public Button Exit;
	public Button Dismiss;

    private bool touching;
    private int snapframe;
    private bool snapping;
    private float curplace;
    private float curtime;
    private float touchtime;
    private float touchdist;

    public override void Init()
    {
        SoundToggle.onValueChanged.AddListener(val =>
        {
            // A toggle that is on means muted: true sets the volume to 0 and false sets it to 4.
            Settings.SoundVol = val ? 0 : 4;
            selectSound.Play();
            Settings.Apply();
            // From the reset state, a sound change counts 1, a music change 2, and so on. Changing
            // the same toggle twice in a row resets the count to 0, so only a strict alternation
            // reaches 16.
            if (!LastSound)
            {
                UnlockCount++;
                if (UnlockCount == 16)
                {
                    GameState.Instance.UnlockEverything(Talky.Talkies.SelectMany(t => t.Levels).ToArray());
                    BuildMenu();
                }
            }
            else
            {
                UnlockCount = 0;
            }
            LastSound = true;
        });
        MusicToggle.onValueChanged.AddListener(val =>
        {
            Settings.MusicVol = val ? 0 : 4;
            selectSound.Play();
            Settings.Apply();
            if (LastSound)
            {
                UnlockCount++;
                if (UnlockCount == 16)
                {
                    GameState.Instance.UnlockEverything(Talky.Talkies.SelectMany(t => t.Levels).ToArray());
                    BuildMenu();
                }
            }
            else
            {
                UnlockCount = 0;
            }
            LastSound = false;
        });
        Exit.onClick.AddListener(Menu);
        Dismiss.onClick.AddListener(player.Pause);
        // On iPhoneX the parent panel is inset 40 units on each side and 20 at top and bottom.
        if (MenuCam.iPhoneX)
        {
            ((RectTransform)transform.parent).offsetMax = new Vector2(-40, -20);
            ((RectTransform)transform.parent).offsetMin = new Vector2(40, 20);
        }
    }

    protected override void LayoutMenu()
    {
    }

	protected override void CreateMenu()
	{
		// Each menu rebuild restarts the unlock sequence and syncs the toggles and their Toggler
		// visuals with the saved volumes.
		UnlockCount = 0;
		LastSound = false;
        SoundToggle.isOn = Settings.SoundVol == 0;
		SoundToggle.GetComponent<Toggler>().OnTargetToggleValueChanged(SoundToggle.isOn);
        MusicToggle.isOn = Settings.MusicVol == 0;
		MusicToggle.GetComponent<Toggler>().OnTargetToggleValueChanged(MusicToggle.isOn);
    }

    protected override void UpdateMenu()
    {
        Dismiss.targetGraphic.enabled = Continuing;
        UpdateItems(true);
        // The selection bars use the Highlighted colour on open levels and the Locked colour on
        // the rest.
        selecttop.color = selectbottom.color = (index < openLevels ? Highlighted : Locked);
        var dc = GameState.Instance.DeathCount(levels[index]);
        if (MenuCam.Mode == GameMode.Trial)
        {
            Message.text = ScriptLocalization.PauseMenu.NoSelectTrial;
            DeathCount.text = string.Empty;
            AtomikCount.text = string.Empty;
            AtomikCount.color = Basic;
        } else if (index < openLevels)
        {
            if (beaten[index])
            {
                Message.text = string.Empty;
                DeathCount.text = string.Format(ScriptLocalization.PauseMenu.Deaths, dc);
                var coins = GameState.Instance.CoinCount(levels[index], false);
                AtomikCount.text = string.Format(ScriptLocalization.PauseMenu.Atomiks, coins + "/" + levels[index].TotalCoins);
                AtomikCount.color = coins > 0 ? Atomiks : Basic;
            }
            else
            {
                DeathCount.text = string.Format(ScriptLocalization.PauseMenu.Deaths, dc);
                Message.text = string.Empty;
                AtomikCount.text = ScriptLocalization.PauseMenu.Incomplete;
                AtomikCount.color = Basic;
            }
        } else
        {
            if (index >= MenuCam.DemoLevels && MenuCam.Demo)
            {
                Message.text = ScriptLocalization.Demo.LockedLevel;
            }
            else
            {
                // The act named is the one before the selected level's act. If actCount were 5,
                // index 12 gives 12 / 5 - 1 = 1, so acts[1]; indexes below 10 clamp to acts[0].
                Message.text = string.Format(ScriptLocalization.PauseMenu.Locked, (Talky.actCount - Talky.skippable) + "/" + Talky.actCount, acts[Mathf.Max(0, index / Talky.actCount - 1)]);
            }
            DeathCount.text = string.Empty;
            AtomikCount.text = string.Empty;
            AtomikCount.color = Basic;
        }
        LevelText.text = ScriptLocalization.PauseMenu.Select;

        // Gives the visible share of the content and the margin that centres it, then clamps the
        // scroll so it stays between the first and last level items.
        var visheight = menuheight / fullheight;
        var offset = (fullheight - menuheight) / 2.0f / fullheight;
        var posmax = 1.0f - (float)FromIndex(0) / (items.Count - 1);
        var posmin = 1.0f - (float)FromIndex(num - 1) / (items.Count - 1);
        rect.verticalNormalizedPosition = Mathf.Clamp(rect.verticalNormalizedPosition, posmin, posmax);
        var pos = ((1.0f - ((rect.verticalNormalizedPosition - offset) / visheight)) * FromIndex(num - 1)) + 0.5f;
        // Row positions include extra rows beyond the levels, so this subtracts two rows for each
        // act block of actCount + 2 rows already passed. It subtracts one fewer when the row under
        // pos is not a level.
        pos -= (Mathf.FloorToInt(pos - 2) / (Talky.actCount + 2) + 1) * 2 - (IsIndex(Mathf.FloorToInt(pos)) ? 0 : 1);
        index = Mathf.FloorToInt(pos);
        index = Mathf.Clamp(index, 0, num - 1);
        var touched = false;
		if (Runput.SELECT)
            Load();
		foreach (var touch in Input.touches)
		{
			if (touch.phase != TouchPhase.Ended)
			{
                touched = true;
                // Movement and time add up over every frame a finger is down, so a slow drag stops
                // counting as a tap.
                touchdist += touch.deltaPosition.magnitude;
                touchtime += touch.deltaTime;
            }
			else
            {
                // A release counts as a tap only when the touch moved under 10 pixels and lasted
                // under 0.5 s, the list is nearly still, and the touch is in the middle half of
                // the screen's height.
                if (touch.deltaPosition.magnitude < 10 && touchtime < 0.5f && touchdist < 10 && Mathf.Abs(rect.velocity.y) < 100 && touch.position.y > Screen.height / 4f && touch.position.y < (Screen.height * 3 / 4f))
                {
                    Load();
                }
			}
		}
        if (!touched)
        {
            touchtime = 0;
            touchdist = 0;
        }
        // Snapping starts once the list moves slower than 100 and no finger is down. It remembers
        // the starting position and lerps to the selected row over 15 frames, so frame 6 is 0.4 of
        // the way.
        if (Mathf.Abs(rect.velocity.y) < 100 && !touched)
        {
            if (!snapping)
            {
                curplace = rect.verticalNormalizedPosition;
                snapframe = 0;
                snapping = true;
            }
            rect.verticalNormalizedPosition = Mathf.Lerp(curplace, 1 - (float)FromIndex(index) / (items.Count - 1), Mathf.Clamp01(snapframe / 15.0f));
            snapframe++;
        }
        else
        {
            snapping = false;
        }
    }
}
