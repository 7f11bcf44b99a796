// Stand-in for the game engine (UnityEngine): the engine is not on these machines. The immediate-mode GUI draws
// nothing: buttons and text fields answer with the input that EngineLoop injects (a click by label or at a screen point,
// typed text), styles measure text with plain font metrics, and events carry what the caller sent.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>Points that one scroll-wheel step moves a scroll view by.</summary>
        const float ScrollStep = 20f;

        static readonly GUISkin standard = new GUISkin();
        static readonly List<(Rect area, Vector2 shift)> clips = new List<(Rect, Vector2)>();
        static GUISkin chosen;
        internal static Event current;

        /// <summary>The skin of the current OnGUI call; null puts back the default skin.</summary>
        public static GUISkin skin { get => chosen ?? standard; set => chosen = value; }
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>Each OnGUI call starts from the default skin, colour, matrix and no clip.</summary>
        internal static void Begin(Event e, int scriptDepth)
        {
            current = e;
            depth = scriptDepth;
            chosen = null;
            color = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            clips.Clear();
        }

        internal static void End()
        {
            current = null;
            clips.Clear();
        }

        static Vector2 Shift()
        {
            var shift = Vector2.zero;
            foreach (var c in clips) shift += c.shift;
            return shift;
        }

        internal static Vector2 ToLocal(Vector2 screen) => matrix.Undo2D(screen) - Shift();
        internal static Vector2 ToScreen(Vector2 local) => matrix.Apply2D(local + Shift());

        /// <summary>Whether a screen point falls in the rect (current GUI coordinates) and inside every open clip.</summary>
        internal static bool Hits(Rect rect, Vector2 screen)
        {
            var p = matrix.Undo2D(screen);
            foreach (var c in clips)
            {
                if (!c.area.Contains(p)) return false;
                p -= c.shift;
            }
            return rect.Contains(p);
        }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static bool Button(Rect position, string text, GUIStyle style) => Press(position, text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Press(position, content?.text);
        /// <summary>A click on it (as on a button) turns the value over.</summary>
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Press(position, text) ? !value : value;

        /// <summary>
        /// True for an injected click on this label, or on the MouseUp of a left click inside the rect. A press inside
        /// the rect uses up its event, as the engine's button does.
        /// </summary>
        static bool Press(Rect rect, string text)
        {
            if (!enabled) return false;
            if (!string.IsNullOrEmpty(text) && EngineLoop.TakeLabel(text)) return true;
            var e = current;
            if (e is null || e.button != 0 || (e.type != EventType.MouseDown && e.type != EventType.MouseUp) || !Hits(rect, e.screenPosition))
                return false;
            bool released = e.type == EventType.MouseUp;
            e.Use();
            return released;
        }

        /// <summary>The injected text for this field, if any is waiting; else the text it was given.</summary>
        public static string TextField(Rect position, string text, GUIStyle style) => enabled ? EngineLoop.TakeText(position) ?? text : text;

        /// <summary>Opens a scroll view; a ScrollWheel event over it moves the view, within its content.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            var e = current;
            if (e is not null && e.type == EventType.ScrollWheel && Hits(position, e.screenPosition))
            {
                scrollPosition = new Vector2(
                    Mathf.Clamp(scrollPosition.x + e.delta.x * ScrollStep, 0f, Mathf.Max(0f, viewRect.width - position.width)),
                    Mathf.Clamp(scrollPosition.y + e.delta.y * ScrollStep, 0f, Mathf.Max(0f, viewRect.height - position.height)));
                e.Use();
            }
            clips.Add((position, position.position - viewRect.position - scrollPosition));
            return scrollPosition;
        }

        public static void EndScrollView() => EndClip();
        public static void BeginClip(Rect position) => clips.Add((position, position.position));

        public static void EndClip()
        {
            if (clips.Count > 0) clips.RemoveAt(clips.Count - 1);
        }
    }

    public static class GUIUtility
    {
        /// <summary>Turns the GUI matrix about a point given in current GUI coordinates.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) => About(pivotPoint, Matrix4x4.RotateZ(angle));

        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) => About(pivotPoint, Matrix4x4.Scale(new Vector3(scale.x, scale.y, 1f)));

        static void About(Vector2 pivot, Matrix4x4 change)
        {
            Vector3 at = GUI.ToScreen(pivot);
            GUI.matrix = Matrix4x4.Translate(at) * change * Matrix4x4.Translate(at * -1f) * GUI.matrix;
        }
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight, LowerCenter, LowerRight }
    public enum TextClipping { Overflow, Clip }
    public enum FontStyle { Normal, Bold }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    /// <summary>A text style. Sizes come from plain metrics: a character is 0.55 of the font size wide, a line 1.2 high.</summary>
    public class GUIStyle
    {
        const float DefaultFontSize = 12f;
        static readonly GUIStyle noneStyle = new GUIStyle();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = Copy(other.normal);
            hover = Copy(other.hover);
            active = Copy(other.active);
            padding = other.padding.Copy();
            margin = other.margin.Copy();
            border = other.border.Copy();
            overflow = other.overflow.Copy();
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
        }

        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        public static GUIStyle none => noneStyle;

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }

        float Size => fontSize > 0 ? fontSize : DefaultFontSize;
        float LineHeight => (float)Math.Ceiling(Size * 1.2f);
        float CharWidth => Size * 0.55f;
        string Plain(GUIContent content) => richText ? Regex.Replace(content?.text ?? "", "<[^>]*>", "") : content?.text ?? "";

        public Vector2 CalcSize(GUIContent content)
        {
            var lines = Plain(content).Split('\n');
            float width = 0f, height = lines.Length * LineHeight;
            foreach (var line in lines) width = Math.Max(width, line.Length * CharWidth);
            var image = content?.image;
            if (image is not null) { width += image.width; height = Math.Max(height, image.height); }
            return new Vector2(width + padding.horizontal, height + padding.vertical);
        }

        /// <summary>The height the content takes at this width, lines wrapping when wordWrap is set.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            if (!wordWrap) return CalcSize(content).y;
            float room = Math.Max(1f, width - padding.horizontal);
            int lines = 0;
            foreach (var line in Plain(content).Split('\n')) lines += Math.Max(1, (int)Math.Ceiling(line.Length * CharWidth / room));
            return lines * LineHeight + padding.vertical;
        }

        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent() : this("") { }
        public GUIContent(string text) : this(text, null) { }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }

        public string text { get; set; }
        internal Texture image { get; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle toggle { get; set; } = new GUIStyle();
    }

    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Used }

    /// <summary>A GUI event. Inside OnGUI, mousePosition is in the current GUI coordinates (matrix, clips, scroll views).</summary>
    public sealed class Event
    {
        internal Vector2 screenPosition;

        public static Event current => GUI.current;

        public EventType type { get; set; }
        public Vector2 delta { get; set; }
        public KeyCode keyCode { get; set; }
        public int button { get; set; }

        public Vector2 mousePosition
        {
            get => ReferenceEquals(this, GUI.current) ? GUI.ToLocal(screenPosition) : screenPosition;
            set => screenPosition = ReferenceEquals(this, GUI.current) ? GUI.ToScreen(value) : value;
        }

        public void Use() => type = EventType.Used;
    }

    public enum KeyCode { None, Return, Escape, Space, Equals, Minus, KeypadPlus, KeypadMinus, KeypadEnter, UpArrow, DownArrow, RightArrow, LeftArrow }

    /// <summary>Keys as EngineLoop.PressKey and HoldKey set them.</summary>
    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineLoop.IsHeld(key);
        public static bool GetKeyDown(KeyCode key) => EngineLoop.down.Contains(key);
    }
}
