// Stand-in for the engine's canvas components, RectTransformUtility and the immediate-mode GUI: values are kept,
// nothing is drawn, no GUI control is ever clicked or changed (each returns the value it was given).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        float alphaValue = 1f;
        public Color color { get; set; } = Color.white;
        public void SetAlpha(float alpha) => alphaValue = alpha;
    }

    public static class RectTransformUtility
    {
        // Screen space is taken as the canvas's world space (an overlay canvas), so the point is brought into the
        // rect's local space by its transform.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local)) return false;
            return rect.rect.Contains(local);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 l = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(l.x, l.y);
            // This always reports success, unlike Unity, which returns false when the screen ray
            // does not hit the rect's plane; the camera is never used.
            return true;
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            fontSize = other.fontSize;
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
    }

    public class GUIContent
    {
        public static GUIContent none => new GUIContent("");
        public string text { get; set; }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

    // The GUI pass under way; there is no window, so it stays a layout pass.
    public class Event
    {
        public static Event current { get; } = new Event();
        public EventType type => EventType.Layout;
    }

    public static class GUI
    {
        static GUISkin defaultSkin;
        public static GUISkin skin { get => defaultSkin ??= ScriptableObject.CreateInstance<GUISkin>(); set => defaultSkin = value; }
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static bool Button(Rect position, string text) => false;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
    }

    public static class GUIUtility
    {
        // There is no system clipboard; the text is kept here.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// This always gives a zero-sized rect at the origin, unlike Unity, which returns the rect
        /// the layout reserved.
        /// </summary>
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => new Rect(0f, 0f, 0f, 0f);
    }

    public static class GUILayout
    {
        static readonly GUILayoutOption option = new GUILayoutOption();

        /// <summary>
        /// The size and flag arguments are ignored and one shared option is returned, unlike Unity,
        /// where each option carries its value into the layout.
        /// </summary>
        public static GUILayoutOption Width(float width) => option;
        public static GUILayoutOption Height(float height) => option;
        public static GUILayoutOption ExpandWidth(bool expand) => option;

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value;
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) => value;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static string TextArea(string text, params GUILayoutOption[] options) => text;
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) => selected;
    }
}
