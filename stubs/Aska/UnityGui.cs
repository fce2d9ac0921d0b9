// Plain stand-in for Unity's IMGUI, for running the plug-in outside the game. Not Unity's code: a click
// from the host lands on the enabled control under it through GUI.matrix, and every control drawn is recorded.
using AskaStandIn;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) => this.text = text;
        public string text { get; set; } = "";
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
            hover.textColor = other.hover.textColor;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new();
        public GUIStyleState hover { get; } = new();
    }

    public sealed class GUISkin
    {
        public GUIStyle button { get; } = new();
        public GUIStyle label { get; } = new();
        public GUIStyle horizontalSlider { get; } = new();
        public GUIStyle horizontalSliderThumb { get; } = new();
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static GUISkin skin { get; } = new();

        /// <summary>
        /// This returns true as soon as a host click lands on the enabled rect. Unity's Button
        /// returns true on the mouse release over a button that was also pressed.
        /// </summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Record("button", position, content.text, style);
            // The first enabled control whose rect holds the click takes it, so controls drawn
            // later in the same frame do not see it.
            return Take(position) is not null;
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("label", position, content.text, style);

        /// <summary>Recorded with the texture's first pixel as tinted by GUI.color.</summary>
        public static void DrawTexture(Rect position, Texture image)
        {
            var c = color;
            if (image is Texture2D t && t.GetRawTextureData() is { } d)
                c = new Color(c.r * d[0] / 255f, c.g * d[1] / 255f, c.b * d[2] / 255f, c.a * d[3] / 255f);
            Record("texture", position, c.ToString(), null);
        }

        /// <summary>A click on the track takes the value at the clicked point and sets changed.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            if (Take(position) is { } at)
            {
                value = leftValue + (rightValue - leftValue) * Math.Clamp((at.x - position.x) / position.width, 0f, 1f);
                changed = true;
            }
            Record("slider", position, FormattableString.Invariant($"{value:0.###} in {leftValue:0.###}..{rightValue:0.###}"), null);
            return value;
        }

        /// <summary>The click's point in this control's space, when it lands on the control.</summary>
        private static Vector2? Take(Rect position)
        {
            if (!enabled || Engine.Click is not { } click) return null;
            Vector2 local = matrix.inverse.MultiplyPoint3x4(click);
            if (!position.Contains(local)) return null;
            Engine.Click = null;
            return local;
        }

        private static void Record(string kind, Rect r, string text, GUIStyle? style)
        {
            var corners = new[] { new Vector3(r.x, r.y, 0f), new Vector3(r.xMax, r.y, 0f), new Vector3(r.x, r.yMax, 0f), new Vector3(r.xMax, r.yMax, 0f) }
                .Select(matrix.MultiplyPoint3x4).ToList();
            float x = corners.Min(c => c.x), y = corners.Min(c => c.y);
            Engine.Screen.Add(new Drawn(kind, new Rect(x, y, corners.Max(c => c.x) - x, corners.Max(c => c.y) - y), text, enabled,
                style?.fontStyle == FontStyle.Bold));
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) =>
            GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0f, 0f, angle), new Vector3(1f, 1f, 1f))
                * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, new Vector3(1f, 1f, 1f)) * GUI.matrix;
    }
}
