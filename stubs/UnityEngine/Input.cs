// Stand-in for the Unity engine (not the real engine): keyboard and touch input, set each frame by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Home = 278,
        RightShift = 303, LeftShift, RightCommand = 309, LeftCommand,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }

    public struct Touch
    {
        public Vector2 position, deltaPosition;
        public float deltaTime;
        public TouchPhase phase;
    }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !last.Contains(key);
        public static bool anyKeyDown => held.Any(k => !last.Contains(k));
        public static Touch[] touches => (Touch[])current.Clone();
        public static int touchCount => current.Length;

        // Host API (not Unity): the keys held from now on (until the next call).
        public static void SetKeys(IEnumerable<KeyCode> keys) => held = new HashSet<KeyCode>(keys);
        // Host API (not Unity): this frame's touches (cleared when the frame ends).
        public static void SetTouches(IEnumerable<Touch> touches) => current = touches.ToArray();

        internal static void EndFrame()
        {
            last = new HashSet<KeyCode>(held);
            current = new Touch[0];
        }
    }
}
