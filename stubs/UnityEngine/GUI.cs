// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI, GUILayout, styles, textures, events,
// key codes. Nothing is drawn: each call keeps the text it was asked to show this frame (GUI.Shown)
// for the host to print, and returns what it was given, unless the host clicked a control by its
// text (GUI.Click) or set the control after a label (GUI.Set).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum EventType { KeyDown, Repaint, Used }

    public class Event
    {
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
        public void Use() { type = EventType.Used; }
    }

    public sealed class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.white;
    }

    public enum TextAnchor { MiddleLeft, MiddleRight }
    public enum FontStyle { Normal, Bold, Italic }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
            focused = new GUIStyleState(), onNormal = new GUIStyleState(), onHover = new GUIStyleState(),
            onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset(), overflow = new RectOffset();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true, stretchWidth = true;
        public float fixedWidth, fixedHeight;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            // Copies only the font, alignment, wrap, rich-text and fixed-size settings. Unlike
            // Unity's copy constructor, the state, offset and stretch fields keep their defaults.
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; wordWrap = other.wordWrap;
            richText = other.richText; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle(), window = new GUIStyle(),
            textField = new GUIStyle(), textArea = new GUIStyle(), toggle = new GUIStyle(), horizontalSlider = new GUIStyle(),
            horizontalSliderThumb = new GUIStyle(), verticalScrollbar = new GUIStyle(), horizontalScrollbar = new GUIStyle(),
            scrollView = new GUIStyle();
    }

    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point }
    public enum TextureFormat { RGBA32 }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        readonly Color[] _px;
        /// <summary>
        /// The format and mipChain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            _px = new Color[Math.Max(1, width * height)];
        }
        /// <summary>
        /// Coordinates outside the texture are not clamped or wrapped as in Unity, so they land on
        /// the wrong pixel or throw.
        /// </summary>
        public void SetPixel(int x, int y, Color c) { _px[y * width + x] = c; }
        /// <summary>
        /// Does nothing: no pixels are uploaded, where Unity sends them to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class GUILayoutOption
    {
        internal readonly string kind; internal readonly float value;
        internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true, changed;
        public static GUISkin skin = new GUISkin();
        public static Matrix4x4 matrix = Matrix4x4.identity;

        /// <summary>What was shown this frame, in order.</summary>
        public static readonly List<string> Shown = new List<string>();
        static readonly List<string> _clicks = new List<string>();
        static readonly Dictionary<string, string> _sets = new Dictionary<string, string>();
        static string _lastLabel;

        /// <summary>The host clicks the next button, toggle or grid cell that shows this text in this frame.</summary>
        public static void Click(string text) { _clicks.Add(text); }
        /// <summary>The host sets the next slider, toggle or text field drawn after this label (or
        /// showing this text) in this frame to the value.</summary>
        public static void Set(string label, string value) { _sets[label] = value; }
        internal static void BeginFrame() { Shown.Clear(); _lastLabel = null; enabled = true; color = Color.white; matrix = Matrix4x4.identity; }
        /// <summary>What no control took in its frame is dropped.</summary>
        internal static void EndFrame() { _clicks.Clear(); _sets.Clear(); }

        internal static void Show(string s) { Shown.Add(s); }
        internal static void ShowLabel(string s) { if (!string.IsNullOrEmpty(s)) { Shown.Add(s); _lastLabel = s.Trim(); } }
        internal static bool TakeClick(string text)
        {
            if (!enabled || text == null) return false;
            int i = _clicks.IndexOf(text);
            if (i < 0) i = _clicks.IndexOf(text.Trim());
            if (i < 0) return false;
            _clicks.RemoveAt(i);
            changed = true;
            return true;
        }
        internal static bool TakeSet(string own, out string value)
        {
            value = null;
            if (!enabled) return false;
            string key = own != null && _sets.ContainsKey(own.Trim()) ? own.Trim() : _lastLabel;
            if (key == null || !_sets.TryGetValue(key, out value)) return false;
            _sets.Remove(key);
            _lastLabel = null;
            changed = true;
            return true;
        }

        internal static bool DoButton(string text)
        {
            Show("[" + text + "]");
            return TakeClick(text);
        }
        internal static bool DoToggle(bool value, string text)
        {
            Show((value ? "[x] " : "[ ] ") + text);
            if (TakeClick(text)) return !value;
            string v;
            if (TakeSet(text, out v)) return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("on", StringComparison.OrdinalIgnoreCase);
            return value;
        }
        internal static float DoSlider(float value, float min, float max)
        {
            string v;
            if (TakeSet(null, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)) value = f;
            Show("<slider " + value.ToString("0.###", CultureInfo.InvariantCulture) + " in " + min + ".." + max + ">");
            return value;
        }
        internal static string DoTextField(string text)
        {
            string v;
            if (TakeSet(text, out v)) text = v;
            Show("<field: " + text + ">");
            return text;
        }
        internal static int DoGrid(int selected, string[] texts)
        {
            for (int i = 0; i < texts.Length; i++)
                if (i != selected && TakeClick(texts[i])) { selected = i; break; }
            var parts = new List<string>();
            for (int i = 0; i < texts.Length; i++) parts.Add(i == selected ? "*" + texts[i] + "*" : texts[i]);
            Show("{" + string.Join(" | ", parts) + "}");
            return selected;
        }
        internal static void DoWindow(int id, WindowFunction func, string title)
        {
            Show("== " + title + " ==");
            func(id);
        }

        public static void Label(Rect r, string text, GUIStyle style) { ShowLabel(text); }
        public static void Label(Rect r, GUIContent c, GUIStyle style) { ShowLabel(c.text); }
        public static bool Button(Rect r, string text, GUIStyle style) { return DoButton(text); }
        public static float HorizontalSlider(Rect r, float value, float min, float max) { return DoSlider(value, min, max); }
        /// <summary>
        /// Draws nothing, and DragWindow never moves a window. So Window always returns the
        /// rectangle it was given, where Unity returns the window's new position.
        /// </summary>
        public static void DrawTexture(Rect r, Texture t) { }
        public static void DragWindow(Rect r) { }
        public static Rect Window(int id, Rect r, WindowFunction func, GUIContent title, GUIStyle style) { DoWindow(id, func, title.text); return r; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) { return new GUILayoutOption("w", w); }
        public static GUILayoutOption Height(float h) { return new GUILayoutOption("h", h); }
        public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption("minw", w); }
        public static GUILayoutOption MinHeight(float h) { return new GUILayoutOption("minh", h); }
        public static GUILayoutOption ExpandWidth(bool e) { return new GUILayoutOption("xw", e ? 1 : 0); }
        public static GUILayoutOption ExpandHeight(bool e) { return new GUILayoutOption("xh", e ? 1 : 0); }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.ShowLabel(text); }
        public static void Label(GUIContent c, GUIStyle style, params GUILayoutOption[] o) { GUI.ShowLabel(c.text); }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] o) { return GUI.DoButton(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] o) { return GUI.DoToggle(value, text); }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] o) { return GUI.DoToggle(value, text); }
        public static float HorizontalSlider(float value, float min, float max, params GUILayoutOption[] o) { return GUI.DoSlider(value, min, max); }
        public static float HorizontalSlider(float value, float min, float max, GUIStyle s, GUIStyle thumb, params GUILayoutOption[] o) { return GUI.DoSlider(value, min, max); }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] o) { return GUI.DoTextField(text); }
        /// <summary>
        /// maxLength is ignored, so a set value is not cut to that length the way Unity cuts typed
        /// text.
        /// </summary>
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] o) { return GUI.DoTextField(text); }
        /// <summary>
        /// xCount is ignored, and all the cells are shown on one line.
        /// </summary>
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] o) { return GUI.DoGrid(selected, texts); }

        public static Rect Window(int id, Rect r, GUI.WindowFunction func, string title, params GUILayoutOption[] o) { GUI.DoWindow(id, func, title); return r; }
        public static Rect Window(int id, Rect r, GUI.WindowFunction func, string title, GUIStyle style, params GUILayoutOption[] o) { GUI.DoWindow(id, func, title); return r; }
        public static Rect Window(int id, Rect r, GUI.WindowFunction func, GUIContent title, GUIStyle style, params GUILayoutOption[] o) { GUI.DoWindow(id, func, title.text); return r; }

        /// <summary>
        /// The layout groups, areas, scroll views and spaces do nothing here, so no layout is
        /// computed and BeginScrollView returns its position unchanged.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] o) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] o) { }
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] o) { GUI.ShowLabel(text); }
        public static void EndVertical() { }
        public static void BeginArea(Rect r) { }
        public static void BeginArea(Rect r, GUIStyle style) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 pos, params GUILayoutOption[] o) { return pos; }
        public static void EndScrollView() { }
        public static void Space(float px) { }
        public static void FlexibleSpace() { }
    }

    /// <summary>The keys the parts, their settings, the README and the tests name, and F1 to F12 to
    /// rebind to.</summary>
    public enum KeyCode { None, Escape, Insert, Home, BackQuote, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }
}

namespace UnityEngine
{
    public static class GUILayoutUtility
    {
        /// <summary>
        /// Always a rectangle at the origin with the asked size, not a place in a layout as in
        /// Unity.
        /// </summary>
        public static Rect GetRect(float width, float height, params GUILayoutOption[] o) { return new Rect(0f, 0f, width, height); }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }
}
