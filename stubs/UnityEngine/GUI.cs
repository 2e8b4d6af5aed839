// Stand-in for the Unity engine's immediate-mode GUI and gizmos: GUI, GUILayout, GUIStyle, GUIContent,
// GUISkin, GUILayoutOption and Gizmos. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(Texture image)
        {
            text = "";
            this.image = image;
        }

        /// <summary>
        /// Unity exposes text and image as public properties of GUIContent. Here they are internal
        /// fields, so scripts cannot read them back.
        /// </summary>
        internal string text;

        internal Texture image;
    }

    public class GUIStyle
    {
        internal string name = "";

        public int fontSize { get; set; }
    }

    public sealed class GUISkin : ScriptableObject
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        // The skin's style of that name; the skin keeps it, so settings made on it stay.
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s;
            // An unknown name here creates a new style and keeps it. Unity instead warns that the
            // style was not found in the skin and returns a fallback style.
            if (!styles.TryGetValue(styleName, out s))
            {
                s = new GUIStyle { name = styleName };
                styles[styleName] = s;
            }
            return s;
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly float value;

        internal GUILayoutOption(float value)
        {
            this.value = value;
        }
    }

    public static class GUI
    {
        public static int depth { get; set; }

        public static GUISkin skin { get; set; }

        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width);

        public static GUILayoutOption Height(float height) => new GUILayoutOption(height);

        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) { }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
