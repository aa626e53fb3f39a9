// Small working replacement for the InControl library, written from its callers: keyboard and pad bindings,
// rebinding by listening for the next key or button, and the active device (the host reports the pad's controls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        LeftShift, RightShift, Command, LeftCommand, RightCommand,
        Escape, Return, Tab, Space, Backspace, Home, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
    }

    public enum InputControlType
    {
        Action1, Action2, Action3, Action4, LeftBumper, RightBumper, LeftTrigger, RightTrigger,
        DPadUp, DPadDown, DPadLeft, DPadRight, Start, Back, Select, Options, Menu,
    }

    public abstract class BindingSource : IEquatable<BindingSource>
    {
        // Display name in capitals, words apart: "LEFT SHIFT", "ACTION 4", "7".
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        internal abstract bool IsPressed { get; }
        // "Key:LeftShift", "Key:A+LeftShift", "Device:LeftBumper": the saved form, also the identity.
        internal abstract string Descriptor { get; }

        internal static BindingSource Parse(string descriptor)
        {
            var parts = descriptor.Split(':');
            if (parts[0] == "Device") return new DeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), parts[1]));
            return new KeyBindingSource(parts[1].Split('+').Select(k => (Key)Enum.Parse(typeof(Key), k)).ToArray());
        }

        internal static string Spaced(string name)
        {
            if (name.Length == 4 && name.StartsWith("Key")) return name.Substring(3);
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])", " ").ToUpperInvariant();
        }

        public bool Equals(BindingSource other) { return !(other is null) && Descriptor == other.Descriptor; }
        public override bool Equals(object other) { return Equals(other as BindingSource); }
        public override int GetHashCode() { return Descriptor.GetHashCode(); }
        public static bool operator ==(BindingSource a, BindingSource b) { return a is null ? b is null : a.Equals(b); }
        public static bool operator !=(BindingSource a, BindingSource b) { return !(a == b); }
    }

    public class KeyBindingSource : BindingSource
    {
        static readonly Dictionary<Key, KeyCode[]> codes = new Dictionary<Key, KeyCode[]>();
        readonly Key[] keys;

        public KeyBindingSource(params Key[] keys) { this.keys = keys.Distinct().OrderBy(k => k).ToArray(); }

        // By name: Key7 is Alpha7; Command is either LeftCommand or RightCommand.
        internal static KeyCode[] Codes(Key key)
        {
            if (codes.TryGetValue(key, out var found)) return found;
            var name = key.ToString();
            if (name.Length == 4 && name.StartsWith("Key")) name = "Alpha" + name[3];
            return codes[key] = new[] { name, "Left" + name, "Right" + name }
                .Select(n => Enum.TryParse(n, out KeyCode c) ? c : KeyCode.None).Where(c => c != KeyCode.None).ToArray();
        }

        public override string Name { get { return string.Join(" + ", keys.Select(k => Spaced(k.ToString()))); } }
        public override string DeviceName { get { return "Keyboard"; } }
        internal override bool IsPressed { get { return keys.All(k => Codes(k).Any(c => Input.GetKey(c))); } }
        internal override string Descriptor { get { return "Key:" + string.Join("+", keys); } }
    }

    public class DeviceBindingSource : BindingSource
    {
        readonly InputControlType control;

        public DeviceBindingSource(InputControlType control) { this.control = control; }

        public override string Name { get { return Spaced(control.ToString()); } }
        public override string DeviceName { get { return InputManager.pad.Name; } }
        internal override bool IsPressed { get { return InputManager.Held(control, true); } }
        internal override string Descriptor { get { return "Device:" + control; } }
    }

    public class BindingListenOptions
    {
        // Kept as set; this replacement always offers modifier keys as keys of their own and has no mouse.
        public bool IncludeModifiersAsFirstClassKeys;
        public bool IncludeMouseButtons;
        /// <summary>
        /// Never read here: a binding found while listening is added even when another action of
        /// the set already has it, whereas InControl rejects it unless this is true.
        /// </summary>
        public bool AllowDuplicateBindingsPerSet;
        // 0: no limit. Past the limit the oldest bindings go.
        public uint MaxAllowedBindings;
        // Asked about each binding found while listening: false drops it.
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
    }

    public class PlayerAction
    {
        readonly List<BindingSource> bindings = new List<BindingSource>();
        readonly PlayerActionSet owner;
        int listenFrame = -1;

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            this.owner = owner;
            owner.actions.Add(this);
        }

        public string Name { get; }
        public ReadOnlyCollection<BindingSource> Bindings { get { return bindings.AsReadOnly(); } }
        public bool IsPressed { get { return bindings.Any(b => b.IsPressed); } }
        public bool IsListeningForBinding { get { return listenFrame >= 0; } }

        public void AddDefaultBinding(params Key[] keys) { AddBinding(new KeyBindingSource(keys)); }
        public void AddDefaultBinding(InputControlType control) { AddBinding(new DeviceBindingSource(control)); }
        public bool AddBinding(BindingSource binding)
        {
            if (bindings.Contains(binding)) return false;
            bindings.Add(binding);
            return true;
        }
        public void ClearBindings() { bindings.Clear(); }
        public void ListenForBinding() { listenFrame = Engine.Frame; }
        public void StopListeningForBinding() { listenFrame = -1; }

        // From the frame after ListenForBinding on, the first key or pad control that goes down is offered.
        internal void Listen()
        {
            if (listenFrame < 0 || Engine.Frame <= listenFrame) return;
            var found = Enum.GetValues(typeof(Key)).Cast<Key>().Where(k => k != Key.Command && KeyBindingSource.Codes(k).Any(c => Input.GetKeyDown(c)))
                .Select(k => (BindingSource)new KeyBindingSource(k))
                .Concat(InputManager.Pressed().Select(c => new DeviceBindingSource(c))).FirstOrDefault();
            if (found is null) return;
            var options = owner.ListenOptions;
            if (options.OnBindingFound != null && !options.OnBindingFound(this, found)) return;
            bindings.Remove(found);
            bindings.Add(found);
            while (options.MaxAllowedBindings > 0 && bindings.Count > options.MaxAllowedBindings) bindings.RemoveAt(0);
            StopListeningForBinding();
            options.OnBindingAdded?.Invoke(this, found);
        }
    }

    public abstract class PlayerActionSet
    {
        internal static readonly List<PlayerActionSet> all = new List<PlayerActionSet>();
        internal readonly List<PlayerAction> actions = new List<PlayerAction>();

        public BindingListenOptions ListenOptions = new BindingListenOptions();

        protected PlayerActionSet() { all.Add(this); }

        public PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }

        // JSON of action name -> binding descriptors, e.g. {"Jump":["Key:LeftShift"],"AltJump":["Device:LeftBumper"]}.
        public string Save() { return JsonConvert.SerializeObject(actions.ToDictionary(a => a.Name, a => a.Bindings.Select(b => b.Descriptor))); }

        // Actions missing from the data keep their bindings.
        public void Load(string data)
        {
            var saved = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(data);
            foreach (var action in actions)
            {
                if (!saved.TryGetValue(action.Name, out var list)) continue;
                action.ClearBindings();
                foreach (var descriptor in list) action.AddBinding(BindingSource.Parse(descriptor));
            }
        }
    }

    public class InputControl
    {
        readonly InputControlType type;
        internal InputControl(InputControlType type) { this.type = type; }
        public bool IsPressed { get { return InputManager.Held(type, true); } }
        public bool WasPressed { get { return IsPressed && !InputManager.Held(type, false); } }
    }

    public class InputDevice
    {
        public string Name { get; internal set; }
        public InputControl GetControl(InputControlType controlType) { return new InputControl(controlType); }
        public bool AnyButtonWasPressed { get { return InputManager.Pressed().Any(); } }
    }

    public static class InputManager
    {
        static HashSet<InputControlType> held = new HashSet<InputControlType>(), last = held;
        static int frame;
        internal static readonly InputDevice pad = new InputDevice { Name = "Gamepad" };

        // The keyboard until the pad is first used.
        public static InputDevice ActiveDevice { get; private set; } = new InputDevice { Name = "Keyboard" };
        /// <summary>
        /// Raised only when SetControls first holds a pad control, and the device never switches
        /// back to the keyboard, while InControl raises this at every change of active device.
        /// </summary>
        public static event Action<InputDevice> OnActiveDeviceChanged;

        // A new frame makes this frame's controls last frame's; they stay held until the host sets others.
        static void Roll()
        {
            if (frame == Engine.Frame) return;
            frame = Engine.Frame;
            last = held;
        }
        internal static bool Held(InputControlType control, bool thisFrame) { Roll(); return (thisFrame ? held : last).Contains(control); }
        internal static IEnumerable<InputControlType> Pressed() { Roll(); return held.Except(last); }

        // Host API (not InControl's): the pad controls held this frame (before the frame runs).
        public static void SetControls(IEnumerable<InputControlType> controls)
        {
            Roll();
            held = new HashSet<InputControlType>(controls);
            if (held.Count == 0 || ActiveDevice == pad) return;
            ActiveDevice = pad;
            OnActiveDeviceChanged?.Invoke(pad);
        }
    }

    // Checks every action that listens for a binding, once a frame.
    public class InControlManager : MonoBehaviour
    {
        static InControlManager instance;

        public static InControlManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("InControl");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<InControlManager>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Only runs binding listening: pad state arrives through SetControls, where InControl's
        /// manager polls the attached devices each frame.
        /// </summary>
        void Update()
        {
            foreach (var set in PlayerActionSet.all.ToArray())
                foreach (var action in set.actions.ToArray()) action.Listen();
        }
    }
}
