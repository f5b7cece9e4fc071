// Stand-in for the Unity engine API (the Input System package), so the game's scripts build
// and run without Unity. The host adds a keyboard and sets key states; the loop turns them into
// per-frame presses and releases.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace
    }

    public class InputDevice { }

    public class ButtonControl
    {
        internal bool pressed, pressedBefore;
        public bool isPressed => pressed;
        public bool wasPressedThisFrame => pressed && !pressedBefore;
        public bool wasReleasedThisFrame => !pressed && pressedBefore;
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class AnyKeyControl : ButtonControl { }

    public sealed class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> keys = Enum.GetValues(typeof(Key)).Cast<Key>().ToDictionary(k => k, k => new KeyControl());
        private readonly Dictionary<Key, bool> pending = new Dictionary<Key, bool>();

        public static Keyboard current { get; internal set; }
        public KeyControl this[Key key] => keys[key];
        public AnyKeyControl anyKey { get; } = new AnyKeyControl();
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl digit1Key => keys[Key.Digit1];
        public KeyControl digit2Key => keys[Key.Digit2];
        public KeyControl digit3Key => keys[Key.Digit3];
        public KeyControl hKey => keys[Key.H];
        public KeyControl pKey => keys[Key.P];

        /// <summary>Host side: the key goes down or up at the start of the next frame.</summary>
        public void SetKey(Key key, bool down) => pending[key] = down;

        internal void Update()
        {
            foreach (KeyControl k in keys.Values) k.pressedBefore = k.pressed;
            foreach (var p in pending) keys[p.Key].pressed = p.Value;
            pending.Clear();
            anyKey.pressedBefore = anyKey.pressed;
            // Any key is pressed this frame when some key went down this frame.
            anyKey.pressed = keys.Values.Any(k => k.pressed);
            if (keys.Values.Any(k => k.wasPressedThisFrame)) anyKey.pressedBefore = false;
        }
    }

    public static class InputSystem
    {
        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T();
            if (device is Keyboard k) Keyboard.current = k;
            return device;
        }

        internal static void Reset() => Keyboard.current = null;
        internal static void Update() => Keyboard.current?.Update();
    }
}

