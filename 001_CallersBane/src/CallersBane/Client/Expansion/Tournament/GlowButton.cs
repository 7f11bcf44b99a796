/*
 * Draws a lobby button with a softly pulsing orange light around it and a faint warm wash over its
 * face. Draw builds its two styles on the first call, then draws the halo, the button and the wash
 * in that order, all keyed to one pulse value. The halo and the wash are drawn only on Repaint
 * events, while the button runs on every event so that clicks still register.
 */
using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    // A lobby-style button with an orange light behind it: softly pulsing, with a faint
    // wash over the button itself. The light is drawn underneath the button.
    public sealed class GlowButton
    {
        /// <summary>
        /// Reach is the halo's nine-slice border, the falloff baked into its texture, and how far
        /// the halo extends past the button on each side.
        /// </summary>
        private const int Reach = 24;

        private GUIStyle halo;
        private GUIStyle label;

        public bool Draw(Rect rect, string text)
        {
            if (halo == null)
            {
                halo = new GUIStyle
                {
                    border = new RectOffset(Reach, Reach, Reach, Reach)
                };
                halo.normal.background = SoftLight();

                label = new GUIStyle(GUI.skin.label);
                label.normal.textColor = PanelStyles.Bright;
                label.hover.textColor = Color.white;
            }
            // The skin's, so the button stays the width it was laid out with.
            label.fontSize = GUI.skin.label.fontSize;

            // The pulse swings between 0 and 1 about every 1.57 seconds. The halo alpha therefore
            // ranges from 0.6 to 1.0, and the wash from 0.05 to 0.18, of the current GUI alpha.
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.realtimeSinceStartup * 4f);
            bool repainting = Event.current.type == EventType.Repaint;
            Color before = GUI.color;
            if (repainting)
            {
                GUI.color = new Color(1.0f, 0.80f, 0.30f, before.a * (0.6f + 0.4f * pulse));
                halo.Draw(new Rect(rect.x - Reach, rect.y - Reach, rect.width + Reach * 2, rect.height + Reach * 2), false, false, false, false);
                // Restored so that the button and later controls are not tinted.
                GUI.color = before;
            }

            // LobbyMenu's button.
            bool clicked = LobbyMenu.drawButton(rect, new GUIContent(text), GUI.skin.button, label);

            if (repainting)
            {
                GUI.color = new Color(1.0f, 0.85f, 0.45f, before.a * (0.05f + 0.13f * pulse));
                GUI.DrawTexture(rect, Texture2D.whiteTexture);

                GUI.color = before;
            }

            return clicked;
        }

        private static Texture2D SoftLight()
        {
            Texture2D soft = new Texture2D(64, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "tournament button light" };
            Color32[] pixels = new Color32[64 * 64];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    // This measures the distance into the 24-pixel edge band. At x=0 and x=63 it
                    // is 24; from x=24 to x=39 it is 0. For example, at x=12, y=30 it gives alpha
                    // 0.5, which the smoothstep keeps at 127.
                    float outside = Mathf.Max(0.0f, Mathf.Max(Reach - x, x - (64.0f - 1 - Reach)));
                    float above = Mathf.Max(0.0f, Mathf.Max(Reach - y, y - (64.0f - 1 - Reach)));
                    float distance = Mathf.Sqrt(outside * outside + above * above);
                    float alpha = Mathf.Clamp01(1.0f - distance / Reach);
                    pixels[y * 64 + x] = new Color32(255, 255, 255, (byte)(255.0f * alpha * alpha * (3.0f - 2.0f * alpha)));
                }
            }
            soft.SetPixels32(pixels);
            soft.Apply();
            return soft;
        }
    }
}
