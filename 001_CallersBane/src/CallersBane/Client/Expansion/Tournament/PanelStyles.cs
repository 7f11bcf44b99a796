using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    /// <summary>
    /// GUI styles sized off the screen, built on the game's RegularUI skin.
    ///
    /// Sized in the screen's height rather than constants, so the panels read the same
    /// at any resolution.
    /// </summary>
    public sealed class PanelStyles
    {
        /// <summary>The panels' gold, for rules and symbols drawn between words.</summary>
        public static readonly Color Gold = new Color(0.97f, 0.84f, 0.5f);
        /// <summary>Headings and figures.</summary>
        public static readonly Color Bright = new Color(1.0f, 0.93f, 0.72f);
        /// <summary>A figure that needs attention.</summary>
        public static readonly Color Warning = new Color(1.0f, 0.55f, 0.35f);
        private static readonly Color Body = new Color(0.88f, 0.84f, 0.75f);
        private static readonly Color Faded = new Color(0.66f, 0.61f, 0.52f);

        public GUISkin Skin { get; private set; }
        public GUIStyle Title { get; private set; }
        public GUIStyle Heading { get; private set; }
        public GUIStyle Big { get; private set; }
        public GUIStyle Caption { get; private set; }
        public GUIStyle Text { get; private set; }
        public GUIStyle Small { get; private set; }
        public GUIStyle Dim { get; private set; }
        /// <summary>Wrapped body text in the faded colour.</summary>
        public GUIStyle DimText { get; private set; }
        public GUIStyle Row { get; private set; }
        public GUIStyle RowSelected { get; private set; }
        public GUIStyle Field { get; private set; }
        public GUIStyle ButtonStyle { get; private set; }
        public GUIStyle MainButton { get; private set; }

        public bool Button(Rect rect, string label)
        {
            return Button(rect, label, ButtonStyle);
        }

        public bool PrimaryButton(Rect rect, string label)
        {
            return Button(rect, label, MainButton);
        }

        private static bool Button(Rect rect, string label, GUIStyle style)
        {
            if (!GUI.Button(rect, label, style))
            {
                return false;
            }
            App.AudioScript.PlaySFX("Sounds/pelrerex/UI/ui_button_click");
            return true;
        }

        public static string CardLine(Card c)
        {
            return c.getName() + "  (" + c.getCostTotal().ToString() + ")";
        }

        /// <summary>
        /// Call before drawing, each frame or on resize. The styles are built only once, while font
        /// sizes and padding are recomputed from the current screen height every time.
        /// </summary>
        public void Refresh()
        {
            if (Skin == null)
            {
                Skin = (GUISkin)ResourceManager.Load("_GUISkins/RegularUI");
            }

            if (Title == null)
            {
                Title = new GUIStyle(Skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, wordWrap = false };
                Title.normal.textColor = Gold;

                Heading = new GUIStyle(Title) { clipping = TextClipping.Clip };

                Big = new GUIStyle(Heading) { alignment = TextAnchor.MiddleCenter };
                Big.normal.textColor = Bright;

                Text = new GUIStyle(Skin.label) { wordWrap = true, richText = true, alignment = TextAnchor.UpperLeft };
                Text.normal.textColor = Body;

                Small = new GUIStyle(Text) { wordWrap = false, clipping = TextClipping.Clip, alignment = TextAnchor.MiddleLeft };
                DimText = new GUIStyle(Text);
                DimText.normal.textColor = Faded;

                Dim = new GUIStyle(Small);
                Dim.normal.textColor = Faded;
                Caption = new GUIStyle(Dim) { alignment = TextAnchor.MiddleCenter };

                // List rows and form fields on the skin's own button and field faces.
                Row = new GUIStyle(Skin.button) { alignment = TextAnchor.MiddleLeft };
                RowSelected = new GUIStyle(Row);
                RowSelected.normal.textColor = Gold;
                RowSelected.hover.textColor = Gold;
                RowSelected.fontStyle = FontStyle.Bold;

                Field = new GUIStyle(Skin.textField) { alignment = TextAnchor.MiddleLeft };

                ButtonStyle = new GUIStyle(Skin.button) { alignment = TextAnchor.MiddleCenter, wordWrap = false, clipping = TextClipping.Clip };

                // Bold and gold, so a primary action stands out from a secondary one.
                MainButton = new GUIStyle(ButtonStyle) { fontStyle = FontStyle.Bold };
                MainButton.normal.textColor = Gold;
                MainButton.hover.textColor = Bright;
            }

            int h = Screen.height;
            // Each size has a minimum for small screens. For example, at 1080 pixels high, Title
            // is 45, Text 28 and Small 25.
            Title.fontSize = Mathf.Max(16, h / 24);
            Heading.fontSize = Mathf.Max(13, h / 32);
            Big.fontSize = Mathf.Max(15, h / 26);
            Text.fontSize = Mathf.Max(12, h / 38);
            Small.fontSize = Mathf.Max(11, h / 42);
            Caption.fontSize = Mathf.Max(10, h / 46);
            // These share Small's size, so rows, fields and dim text line up with one another.
            DimText.fontSize = Small.fontSize;
            Dim.fontSize = Small.fontSize;
            Row.fontSize = Small.fontSize;
            RowSelected.fontSize = Small.fontSize;
            Field.fontSize = Small.fontSize;
            ButtonStyle.fontSize = Mathf.Max(12, h / 36);
            MainButton.fontSize = Mathf.Max(13, h / 32);

            int pad = Mathf.Max(8, h / 70);
            // Horizontal padding only, more on the left than the right. For example, at 1080
            // pixels high, pad is 15, giving 15 left and 7 right.
            Row.padding = new RectOffset(pad, pad / 2, 0, 0);
            RowSelected.padding = Row.padding;
            Field.padding = new RectOffset(pad, pad / 2, 0, 0);
        }

        public static float RowHeight => Mathf.Max(22f, Screen.height * 0.038f);
        public static float ButtonHeight => Mathf.Max(24f, Screen.height * 0.055f);

        public static float LineHeight(GUIStyle style)
        {
            // Measures the height of one line from a tall and a descending glyph; the huge width
            // stops any wrapping.
            return style.CalcHeight(new GUIContent("Ag"), 10000f);
        }

        /// <summary>Draws a paragraph in the given style, wrapped at the area's width, and
        /// returns its height. A non-zero area height bounds this: returns 0 when the text
        /// will not fit, so the caller can drop a block rather than lay it partly over the
        /// next.</summary>
        public float Paragraph(Rect area, string text, GUIStyle style)
        {
            GUIContent content = new GUIContent(text);
            float height = style.CalcHeight(content, area.width);
            // The extra pixel of slack lets text that fits only after rounding still be drawn.
            if (area.height != 0 && area.y + height > area.yMax + 1)
            {
                return 0;
            }
            GUI.Label(new Rect(area.x, area.y, area.width, height), content, style);
            return height;
        }

        /// <summary>Draws a gold heading and the rule under it, returning the height used
        /// so the caller can stack the next block without measuring anything.
        ///
        /// An optional faded note sits after the heading, aligned to the right.</summary>
        public float SectionHeading(Rect area, string text, string note = null)
        {
            float height = LineHeight(Heading);
            GUI.Label(new Rect(area.x, area.y, area.width, height), text, Heading);
            if (note != null)
            {
                float at = Heading.CalcSize(new GUIContent(text)).x + Screen.height * 0.02f;
                float width = area.width - at;
                TextAnchor alignment = Dim.alignment;
                // Dim is shared, so its alignment is switched for this one label and then put
                // back.
                Dim.alignment = TextAnchor.LowerRight;
                GUI.Label(new Rect(area.x + at, area.y, width, height), note, Dim);
                Dim.alignment = alignment;
            }
            Rule(new Rect(area.x, area.y + height, area.width, 1), 0.45f);
            // Adds a small gap below the rule for the next block.
            return height + Screen.height * 0.008f;
        }

        public static void Rule(Rect rect, float alpha)
        {
            Fill(rect, new Color(Gold.r, Gold.g, Gold.b, alpha));
        }

        public static void Fill(Rect rect, Color color)
        {
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, Texture2D.whiteTexture);
            GUI.color = previous;
        }

        public float TileHeight => LineHeight(Heading) + Screen.height * 0.014f;

        /// <summary>A framed tile with a caption and its figure, centred, with a gold
        /// icon before gold amounts.</summary>
        public void Tile(Rect rect, TournamentFact fact)
        {
            new ScrollsFrame(rect).AddNinePatch(ScrollsFrame.Border.DARK_SHARP, NinePatch.Patches.CENTER).Draw();
            GUIContent caption = new GUIContent(fact.Caption);
            GUIContent value = new GUIContent(fact.Value);
            float height = LineHeight(Heading);
            float y = rect.y + (rect.height - height) / 2;
            float captionWidth = Caption.CalcSize(caption).x;
            float valueWidth = Heading.CalcSize(value).x;
            float icon = fact.Gold ? height * 0.6f : 0;
            float gap = height * 0.35f;
            // Centres the whole caption, icon and value run, but never starts it closer than gap
            // to the left edge.
            float x = rect.x + Mathf.Max(gap, (rect.width - captionWidth - gap - (fact.Gold ? icon + gap * 0.5f : 0) - valueWidth) / 2);
            GUI.Label(new Rect(x, y, captionWidth, height), caption, Caption);
            x += captionWidth + gap;
            if (fact.Gold)
            {
                GUI.DrawTexture(new Rect(x, y + (height - icon) / 2, icon, icon), ResourceManager.LoadTexture("Shared/gold_icon"), ScaleMode.ScaleToFit);
                x += icon + gap * 0.5f;
            }

            Color previous = Heading.normal.textColor;
            // Heading is shared, so its colour is switched for this one label and then restored.
            Heading.normal.textColor = fact.Urgent ? Warning : Bright;
            // The value takes whatever width is left, down to zero, keeping half a gap off the
            // right edge.
            GUI.Label(new Rect(x, y, Mathf.Max(0, rect.xMax - gap * 0.5f - x), height), value, Heading);
            Heading.normal.textColor = previous;
        }

        /// <summary>Draws an icon texture scaled to fit the rect.</summary>
        public static void Icon(Rect rect, string texture)
        {
            GUI.DrawTexture(rect, ResourceManager.LoadTexture(texture), ScaleMode.ScaleToFit);
        }
    }
}
