using InControl;
using UnityEngine;

/// <summary>
/// The game's input: the run actions from the player's bindings, the menu controls from fixed
/// keys and the active pad. Menu moves count only on the frame they go down.
/// </summary>
public static class Runput
{
    static RunActions bindings;

    public static bool GUN { get { return bindings != null && (bindings.Gun.IsPressed || bindings.AltGun.IsPressed); } }
    public static bool JUMP { get { return bindings != null && (bindings.Jump.IsPressed || bindings.AltJump.IsPressed); } }
    public static bool RESTART { get { return bindings != null && (bindings.Restart.IsPressed || bindings.AltRestart.IsPressed); } }

    public static bool SELECT { get { return Down(KeyCode.Return, KeyCode.KeypadEnter) || Pad(InputControlType.Action1); } }
    public static bool BACK { get { return Down(KeyCode.Escape, KeyCode.Backspace) || Pad(InputControlType.Action2); } }
    public static bool LEFT { get { return Down(KeyCode.LeftArrow) || Pad(InputControlType.DPadLeft); } }
    public static bool RIGHT { get { return Down(KeyCode.RightArrow) || Pad(InputControlType.DPadRight); } }
    public static bool UP { get { return Down(KeyCode.UpArrow) || Pad(InputControlType.DPadUp); } }
    public static bool DOWN { get { return Down(KeyCode.DownArrow) || Pad(InputControlType.DPadDown); } }
    public static bool PAUSE { get { return Down(KeyCode.Escape, KeyCode.P) || Pad(InputControlType.Start); } }
    // Held, not pressed: the board shows while it is down.
    public static bool LEADER { get { return Input.GetKey(KeyCode.Tab) || InputManager.ActiveDevice.GetControl(InputControlType.Action4).IsPressed; } }
    public static bool ANY { get { return Input.anyKeyDown || InputManager.ActiveDevice.AnyButtonWasPressed; } }

    public static bool isPlayStation { get { return InputManager.ActiveDevice.Name.Contains("PlayStation"); } }

    /// <summary>
    /// Takes up the live player's bindings (after they are made, loaded or saved).
    /// </summary>
    public static void SetShifts()
    {
        bindings = Player.Get().bindings;
    }

    static bool Down(params KeyCode[] keys)
    {
        foreach (var key in keys)
        {
            if (Input.GetKeyDown(key)) return true;
        }
        return false;
    }

    static bool Pad(InputControlType control)
    {
        return InputManager.ActiveDevice.GetControl(control).WasPressed;
    }
}
