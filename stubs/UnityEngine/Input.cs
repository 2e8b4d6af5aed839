// Stand-in for the Unity engine: Input (mouse position, keys, touches, axes), with the values set by the
// player's stand-in before each frame (Input.mousePosition, SetKey, SetTouches, SetAxis), and KeyCode,
// TouchPhase, Touch, TouchScreenKeyboard.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        L = 108,
        Q = 113,
        LeftAlt = 308
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysNow = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysBefore = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touchList = new Touch[0];

        // ---- the player sets these before a frame ----

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                keysNow.Add(key);
            else
                keysNow.Remove(key);
        }

        public static void SetTouches(params Touch[] touches)
        {
            touchList = touches ?? new Touch[0];
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        // Called by PlayerLoop at the end of a frame: what is held now was held "before" in the next frame.
        internal static void EndFrame()
        {
            keysBefore.Clear();
            keysBefore.UnionWith(keysNow);
        }

        // ---- what the game reads ----

        public static bool GetKey(KeyCode key)
        {
            return keysNow.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !keysNow.Contains(key) && keysBefore.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }
    }

    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
    }
}
