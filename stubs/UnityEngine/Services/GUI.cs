// Stand-in for Unity's immediate-mode GUI and Gizmos: state only, nothing is drawn.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void Box(Rect position, string text) {}
        // Stand-in API: the texts of the labels drawn in the last OnGUI pass (the host clears it before each pass).
        public static readonly System.Collections.Generic.List<string> labelsDrawn = new System.Collections.Generic.List<string>();
        public static void Label(Rect position, string text, GUIStyle style) { labelsDrawn.Add(text); }
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) {}
    }
}
