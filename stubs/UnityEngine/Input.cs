// Stand-in for the Unity engine (UnityEngine): Input (mouse, and the pointer as one touch), Touch, KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        static Vector3 _mouse, _lastFrameMouse, _frameDelta;
        static readonly bool[] _held = new bool[3], _down = new bool[3], _up = new bool[3];
        // Button changes wait here; each frame takes at most one change per button, so a quick press and release
        // still gives one frame with the button down.
        static readonly List<KeyValuePair<int, bool>> _pending = new List<KeyValuePair<int, bool>>();

        public static Vector3 mousePosition { get { return _mouse; } }
        public static bool GetMouseButton(int button) { return Valid(button) && _held[button]; }
        public static bool GetMouseButtonDown(int button) { return Valid(button) && _down[button]; }
        public static bool GetMouseButtonUp(int button) { return Valid(button) && _up[button]; }

        /// <summary>
        /// Holding mouse button 0 counts as one touch here; Unity's Input on desktop reports no
        /// touches for the mouse.
        /// </summary>
        public static int touchCount { get { return _held[0] ? 1 : 0; } }
        public static Touch[] touches { get { return _held[0] ? new[] { GetTouch(0) } : new Touch[0]; } }
        public static Touch GetTouch(int index)
        {
            if (index != 0 || !_held[0]) throw new System.IndexOutOfRangeException("Index out of bounds.");
            // The touch vanishes on the frame the button is released, so no touch here ever
            // reports TouchPhase.Ended and tapCount is always 1; Unity reports an Ended touch on
            // the release frame and counts repeated taps.
            return new Touch
            {
                fingerId = 0,
                position = _mouse,
                deltaPosition = _down[0] ? Vector2.zero : (Vector2)_frameDelta,
                tapCount = 1,
                phase = _down[0] ? TouchPhase.Began : _frameDelta != Vector3.zero ? TouchPhase.Moved : TouchPhase.Stationary,
            };
        }

        // Stand-in-own driver.
        public static void SetMouse(Vector3 position) { _mouse = position; }
        public static void SetMouseButton(int button, bool down) { if (Valid(button)) _pending.Add(new KeyValuePair<int, bool>(button, down)); }

        static bool Valid(int button) { return button >= 0 && button < 3; }

        internal static void BeginFrame()
        {
            _frameDelta = _mouse - _lastFrameMouse;
            _lastFrameMouse = _mouse;
            for (int b = 0; b < 3; b++) _down[b] = _up[b] = false;
            bool[] taken = new bool[3];
            for (int i = 0; i < _pending.Count; i++)
            {
                int b = _pending[i].Key;
                if (taken[b]) continue;
                bool down = _pending[i].Value;
                _pending.RemoveAt(i--);
                if (down == _held[b]) continue;
                taken[b] = true;
                _held[b] = down;
                if (down) _down[b] = true; else _up[b] = true;
            }
        }

        internal static void Reset()
        {
            _pending.Clear();
            for (int b = 0; b < 3; b++) _held[b] = _down[b] = _up[b] = false;
            _mouse = _lastFrameMouse = _frameDelta = Vector3.zero;
        }
    }
}
