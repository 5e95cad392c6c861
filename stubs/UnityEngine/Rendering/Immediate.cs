// Stand-in for UnityEngine's immediate-mode drawing: GL, Gizmos and the IMGUI (GUI, GUILayout, GUIStyle,
// GUISkin, GUILayoutOption). Nothing is drawn: buttons return false, fields and sliders return their input,
// windows keep their rect; colours, matrices and styles are held.
namespace UnityEngine
{
    public static class GL
    {
        public const int LINES = 1;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadIdentity() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            alignment = other.alignment;
        }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
        internal readonly float height;

        internal GUILayoutOption(float height) { this.height = height; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        /// <summary>
        /// A plain field that any code can read or replace at any time, unlike Unity, where
        /// GUI.skin and the GUI functions may only be used from inside OnGUI.
        /// </summary>
        public static GUISkin skin = new GUISkin();
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;
        public static bool enabled = true;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
        public static void DragWindow(Rect position) { }
        public static void Label(Rect position, string text) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }

        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
