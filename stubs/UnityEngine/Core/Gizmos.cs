// Stand-in for Unity's Gizmos, GL and IMGUI GUI/GUIStyle (engine not available): drawing calls do nothing, styles keep their values,
// GUI.Label keeps the last text it was given (what the screen shows).
namespace UnityEngine
{
    public static class Gizmos
    {
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    public static class GUI
    {
        public static string LastLabel { get; private set; }

        public static void Label(Rect position, string text) => LastLabel = text;
        public static void Label(Rect position, string text, GUIStyle style) => LastLabel = text;
    }
}
