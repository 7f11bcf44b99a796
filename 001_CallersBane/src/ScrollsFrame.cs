using UnityEngine;

/// <summary>
/// A picture cut in nine: the corners keep their size, the edges stretch along, the centre both
/// ways.
/// </summary>
public class NinePatch {
    public enum Patches {
        /// <summary>The centre is filled as well as the border.</summary>
        CENTER,
    }

    private readonly Texture texture;
    private readonly bool center;

    public NinePatch(Texture texture, Patches patches) {
        this.texture = texture;
        this.center = patches == Patches.CENTER;
    }

    /// <summary>Draws into the rect with corners of the given size; a third of the picture is a corner.</summary>
    public void Draw(Gui.IGui gui, Rect dst, float corner) {
        corner = Mathf.Min(corner, dst.width / 2f, dst.height / 2f);
        float[] xs = { dst.x, dst.x + corner, dst.xMax - corner, dst.xMax };
        float[] ys = { dst.y, dst.y + corner, dst.yMax - corner, dst.yMax };
        const float third = 1f / 3f;
        for (int row = 0; row < 3; row++) {
            for (int col = 0; col < 3; col++) {
                if (row == 1 && col == 1 && !center) continue;
                // Texture coordinates start at the bottom, screen rows at the top.
                gui.DrawTextureWithTexCoords(Rect.MinMaxRect(xs[col], ys[row], xs[col + 1], ys[row + 1]), texture,
                    new Rect(col * third, (2 - row) * third, third, third));
            }
        }
    }
}

/// <summary>
/// The frame of the game's windows and cards, in one of its borders.
/// </summary>
public class ScrollsFrame {
    public enum Border {
        DARK_CURVED,
        DARK_SHARP,
        LIGHT_CURVED,
        LIGHT_SHARP,
        BORDER_1,
        BORDER_2,
    }

    private readonly Rect rect;
    private Gui.IGui gui = new Gui.UnityGui();
    private NinePatch patch;

    public ScrollsFrame(Rect rect) {
        this.rect = rect;
    }

    public ScrollsFrame SetGui(Gui.IGui gui) {
        this.gui = gui;
        return this;
    }

    public ScrollsFrame AddNinePatch(Border border, NinePatch.Patches patches) {
        patch = new NinePatch(ResourceManager.LoadTexture("Shared/Frames/" + border.ToString().ToLowerInvariant()), patches);
        return this;
    }

    public void Draw() {
        if (patch != null) {
            patch.Draw(gui, rect, Screen.height * 0.02f);
        }
    }
}

namespace Gui {
    /// <summary>Draws with the engine's GUI.</summary>
    public class UnityGui : IGui {
        public void SetColor(Color color) {
            GUI.color = color;
        }

        public Color GetColor() {
            return GUI.color;
        }

        public void DrawTexture(Rect dst, Texture tex) {
            GUI.DrawTexture(dst, tex);
        }

        public void DrawTextureWithTexCoords(Rect dst, Texture tex, Rect texCoords) {
            GUI.DrawTextureWithTexCoords(dst, tex, texCoords);
        }
    }

    /// <summary>
    /// Draws GUI among the scene's objects: depth says how far from the camera, so what is drawn
    /// at a smaller depth covers the objects behind it.
    /// </summary>
    public class Gui3D : UnityGui {
        private float depth;

        public float getDepth() {
            return depth;
        }

        public void setDepth(float depth) {
            this.depth = depth;
        }
    }
}

public static class GeomUtil {
    /// <summary>The part of the rect that share marks out, in fractions of its size.</summary>
    public static Rect cropShare(Rect rect, Rect share) {
        return new Rect(rect.x + share.x * rect.width, rect.y + share.y * rect.height, share.width * rect.width, share.height * rect.height);
    }
}

public static class ColorUtil {
    /// <summary>A colour from 0xRRGGBB.</summary>
    public static Color FromHex24(uint rgb) {
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f);
    }
}

public static class TimeUtil {
    /// <summary>A wave between 0 and 1 that goes round speed times 2 pi a second.</summary>
    public static float sin01ForSpeed(float speed) {
        return (Mathf.Sin(Time.realtimeSinceStartup * speed) + 1f) / 2f;
    }
}

public static class GUIUtil {
    /// <summary>Text in the colour over a black shadow one point down and right.</summary>
    public static void drawShadowText(Rect rect, string text, Color color) {
        Color old = GUI.color;
        GUI.color = Color.black;
        GUI.Label(new Rect(rect.x + 1f, rect.y + 1f, rect.width, rect.height), text);
        GUI.color = color;
        GUI.Label(rect, text);
        GUI.color = old;
    }
}

/// <summary>A box to tick, drawn in the skin's button style.</summary>
public class Checkbox {
    private readonly Rect rect;
    private readonly GUISkin skin;

    public Checkbox(Rect rect, GUISkin skin) {
        this.rect = rect;
        this.skin = skin;
    }

    /// <summary>Draws the box; a click flips ticked. True when it changed.</summary>
    public bool Draw(ref bool ticked) {
        if (!GUI.Button(rect, ticked ? "x" : " ", skin == null ? GUI.skin.button : skin.button)) {
            return false;
        }
        ticked = !ticked;
        return true;
    }
}
