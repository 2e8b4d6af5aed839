// Stand-in for the Unity player: a finger on the screen. "touch X Y SECONDS" puts one touch down at the screen's
// point (X, Y) (from the bottom left, as Input.GetTouch gives it), holds it there for SECONDS (a held finger
// reports Moved, as a real one trembles) and lifts it; frames run meanwhile as "wait" runs them (NGUI's camera
// reads the touch there, as the game's code does).
using System.Globalization;
using UnityEngine;

namespace Player
{
    public partial class PlayerHost
    {
        public string Touch(string arg)
        {
            string[] a = arg.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            float x, y, seconds;
            if (a.Length != 3 || !float.TryParse(a[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(a[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || !float.TryParse(a[2], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                return "usage: touch X Y SECONDS\n";
            Vector2 at = new Vector2(x, y);
            Input.SetTouches(new UnityEngine.Touch { position = at, phase = TouchPhase.Began });
            Wait(FrameTime);
            Input.SetTouches(new UnityEngine.Touch { position = at, phase = TouchPhase.Moved });
            Wait(seconds);
            Input.SetTouches(new UnityEngine.Touch { position = at, phase = TouchPhase.Ended });
            Wait(FrameTime);
            Input.SetTouches();
            return "";
        }
    }
}
