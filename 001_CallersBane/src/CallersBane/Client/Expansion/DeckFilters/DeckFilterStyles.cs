/*
 * Loads the menu's font and textures once, when constructed, and builds the GUIStyles from them.
 * Several styles start as copies of another, so a copy takes the settings made on its source up to
 * that point, and later changes to either stay apart. Font sizes are not set here: Size scales the
 * menu's text to a row height, SizePlaques scales the plaques' text to a plaque height, and each
 * call overwrites the sizes set before.
 */
using System;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CallersBane.Client.Expansion.DeckFilters {
    /// <summary>
    /// The styles and textures of the deck filter menu and its plaques, built from the game's own
    /// fonts and textures.
    /// </summary>
    public sealed class DeckFilterStyles {
        /// <summary>The colour the engine emphasises a hovered item in.</summary>
        public static readonly Color Gold = new Color(0.8156863f, 0.63529414f, 0.37254903f, 1);

        public DeckFilterStyles() {
            // The one bold font is given to Button, Label and Plaque, and reaches every style
            // copied from them.
            Font font = (Font)ResourceManager.Load("Fonts/HoneyMeadBB_bold", typeof(Font));
            Background = ResourceManager.LoadTexture("ChatUI/bg_texture");
            CheckboxOn = ResourceManager.LoadTexture("Arena/scroll_browser_button_cb_checked");
            CheckboxOff = ResourceManager.LoadTexture("Arena/scroll_browser_button_cb");
            ArrowDown = ResourceManager.LoadTexture("ChatUI/dropdown_arrow");
            ArrowUp = ResourceManager.LoadTexture("ChatUI/dropdown_arrowup");
            Minus = ResourceManager.LoadTexture("BattleUI/battlegui_number_-");

            // A 4-pixel border on each side keeps the background's corners at their size, while
            // only the middle stretches to the row.
            Row = new GUIStyle {
                    border = new RectOffset(4, 4, 4, 4)
            };
            Row.normal.background = ResourceManager.LoadTexture("ChatUI/button_160a");
            // RowHover keeps Row's border and swaps only the background, so a hovered row lines up
            // exactly with a plain one.
            RowHover = new GUIStyle(Row);
            RowHover.normal.background = ResourceManager.LoadTexture("ChatUI/button_mouseover");

            Button = new GUIStyle {
                    border = new RectOffset(4, 4, 4, 4),
                    alignment = TextAnchor.MiddleCenter,
                    font = font
            };
            Button.normal.background = ResourceManager.LoadTexture("ChatUI/button");
            Button.hover.background = ResourceManager.LoadTexture("ChatUI/button_mouseover");
            Button.normal.textColor = Button.hover.textColor = Color.white;

            // Selected's normal background is Button's hover background, so a selected item always
            // looks hovered.
            Selected = new GUIStyle(Button);
            Selected.normal.background = Button.hover.background;

            Label = new GUIStyle {
                    font = font,
                    alignment = TextAnchor.MiddleLeft,
                    clipping = TextClipping.Clip
            };
            Label.normal.textColor = Color.white;

            Caption = new GUIStyle(Label);
            Caption.normal.textColor = Gold;

            // Value is copied after Caption turns gold, so it keeps the gold text and changes only
            // the alignment.
            Value = new GUIStyle(Caption) {
                    alignment = TextAnchor.MiddleRight
            };

            GUISkin skin = (GUISkin)ResourceManager.Load("_GUISkins/TextEntrySkin");
            // The style is copied from the skin, so setting its font size in Size leaves the
            // skin's own text field as it was.
            TextField = new GUIStyle(skin.textField);

            PlaqueArt = ResourceManager.LoadTexture("DeckBuilder/deckbuilder__plaque01");
            Plaque = new GUIStyle {
                    font = font,
                    alignment = TextAnchor.MiddleCenter,
                    clipping = TextClipping.Clip
            };
            Plaque.normal.textColor = Color.white;
            // Plaque has no hover colour, so only the clickable plaque text turns gold under the
            // mouse.
            PlaqueButton = new GUIStyle(Plaque);
            PlaqueButton.hover.textColor = Gold;
            Close = new GUIStyle();
            Close.normal.background = ResourceManager.LoadTexture("ChatUI/close");
            Close.hover.background = Close.active.background = ResourceManager.LoadTexture("ChatUI/close_mouserover");
        }

        public Texture2D Background { get; }

        public Texture2D CheckboxOn { get; }

        public Texture2D CheckboxOff { get; }

        public Texture2D ArrowDown { get; }

        public Texture2D ArrowUp { get; }

        public Texture2D Minus { get; }

        public GUIStyle Row { get; }

        public GUIStyle RowHover { get; }

        public GUIStyle Button { get; }

        public GUIStyle Selected { get; }

        public GUIStyle Label { get; }

        public GUIStyle Caption { get; }

        public GUIStyle Value { get; }

        public GUIStyle TextField { get; }

        public Texture2D PlaqueArt { get; }

        public GUIStyle Plaque { get; }

        public GUIStyle PlaqueButton { get; }

        public GUIStyle Close { get; }

        /// <summary>The figure button <paramref name="number"/> is drawn as.</summary>
        public static Texture2D Digit(int number) => ResourceManager.LoadTexture("BattleUI/battlegui_number_" + number);

        /// <summary>
        /// Sizes the menu's text to <paramref name="rowHeight"/>.
        /// </summary>
        public void Size(float rowHeight) {
            // The text is 62% of the row height, rounded: for example, a 40-pixel row gives 24.8,
            // which rounds to 25. Row, RowHover and the plaque styles are left untouched.
            int font = Mathf.RoundToInt(rowHeight * 0.62f);
            Button.fontSize = Selected.fontSize = Label.fontSize = Caption.fontSize = Value.fontSize = font;
            TextField.fontSize = font;
        }

        /// <summary>Sizes the plaques' text to their height.</summary>
        public void SizePlaques(float plaqueHeight) => Plaque.fontSize = PlaqueButton.fontSize = Mathf.RoundToInt(plaqueHeight * 0.58f);
    }
}
