// Stand-in for UnityEngine's frame: Time and Input driven by the host (Step, Press, Hold), the
// cursor, the screen, and GUI, whose labels are kept as text in GUI.Drawn.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine
{
    public enum KeyCode { None, E, H, R, LeftAlt, Mouse0 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }

    public static class Time
    {
        public static int frameCount;
        public static float time, unscaledTime, deltaTime = 1f / 60f;

        // Host: ends a frame and advances the clocks by dt.
        public static void Step(float dt)
        {
            frameCount++;
            deltaTime = dt; time += dt; unscaledTime += dt;
            Input.Down.Clear();
            Object.RunLater();
        }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new(), Held = new();

        // Host: a key goes down this frame (and is held until Hold(key, false)).
        public static void Press(KeyCode k) { Down.Add(k); Held.Add(k); }
        public static void Hold(KeyCode k, bool on) { if (on) Held.Add(k); else Held.Remove(k); }

        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetKey(KeyCode k) => Held.Contains(k);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public GUIStyleState normal = new();
    }

    public static class GUI
    {
        public static readonly List<string> Drawn = new();
        public static void Label(Rect r, string text, GUIStyle style) => Drawn.Add(text);
    }
}
