/*
 * Draws the time bank with immediate-mode GUI calls, reading every figure from a TimeBankClock and
 * placing it through TimeBankLayout by screen size. DrawClock passes the clock's seconds to
 * GUIClock and swaps in the bank label and amber colour while the turn runs on the bank. DrawBanks
 * draws one plaque per colour and shows an explanation box under whichever plaque the pointer is
 * over. Textures and styles are loaded lazily, so both public draw methods call Load before
 * anything else.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace CallersBane.Client.Expansion.TimeBank
{
    /// <summary>
    /// The time bank on screen: a plaque each side of the clock with the seconds of each bank, lit
    /// while they are being spent, and an explanation of it under the pointer. Drawn over the battle
    /// board, alongside the clock.
    /// </summary>
    internal sealed class TimeBankView
    {
        private const string Folder = "TimeBank/";

        /// <summary>Its gold, which is the colour the bank is shown in wherever it can be.</summary>
        public static readonly Color Amber = new Color(1f, 0.74f, 0.42f);

        private readonly GUISkin skin;
        /// <summary>
        /// Style laid over a plaque while its bank drains.
        /// </summary>
        private readonly GUIStyle lit;

        /// <summary>
        /// Null until Load runs; a non-null bankLabel is what marks the load as done.
        /// </summary>
        private Texture2D bankLabel, hourglass, glow;
        /// <summary>
        /// These styles are shared by both plaques, so font size and colour are set again on every
        /// draw.
        /// </summary>
        private GUIStyle seconds, title, text;

        public TimeBankView(GUISkin battleSkin, GUIStyle litBox)
        {
            skin = battleSkin;
            lit = litBox;
        }

        /// <summary>The match clock, its turn in the bank's colours while its seconds are being spent.</summary>
        public void DrawClock(GUIClock clock, int round, TimeBankClock bank, float now)
        {
            Load();
            bool draining = bank.InBank(now);
            // The glow is drawn only in the Repaint event, and the saved tint is restored so later
            // GUI calls are not coloured by it.
            if (draining && Event.current.type == EventType.Repaint)
            {
                // A pulsing glow behind the clock while the bank is being spent.
                var tint = GUI.color;
                // Alpha runs from 0.6 to 0.95: a pulse of 0 gives 0.6 and a pulse of 1 gives 0.95.
                GUI.color = new Color(1f, 0.62f, 0.22f, 0.6f + 0.35f * Pulse(2.2f));
                GUI.DrawTexture(TimeBankLayout.Glow(Screen.width, Screen.height), glow);
                GUI.color = tint;
            }
            // While draining, ClockSeconds already returns the bank's seconds, so only the label
            // and colour change here.
            clock.renderTime(round, bank.ClockSeconds(now), draining ? bankLabel : null, draining ? Amber : Color.white, bank.Urgent(now), true);
        }

        /// <summary>Its two plaques, with an explanation under the one the pointer is on.</summary>
        public void DrawBanks(TimeBankClock bank, TileColor left, bool leftIsYou, string leftName, string rightName, float now)
        {
            Load();
            // The right plaque is the other colour; an unknown left colour puts white on the
            // right.
            var right = left == TileColor.white ? TileColor.black : TileColor.white;
            var leftPlaque = DrawPlaque(bank, left, true, now);
            var rightPlaque = DrawPlaque(bank, right, false, now);

            // The plaques are drawn first so that their rectangles can be tested against the
            // pointer.
            Vector2 p = Event.current.mousePosition;
            if (leftPlaque.Contains(p)) DrawExplanation(bank, leftPlaque, true, TimeBankClock.ExplanationTitle(leftIsYou, leftName));
            else if (rightPlaque.Contains(p)) DrawExplanation(bank, rightPlaque, false, TimeBankClock.ExplanationTitle(false, rightName));
        }

        private Rect DrawPlaque(TimeBankClock bank, TileColor color, bool left, float now)
        {
            var plaque = TimeBankLayout.Plaque(Screen.width, Screen.height, left);
            int seconds = bank.BankLeft(color, now);
            bool draining = bank.Draining(color, now);

            var tint = GUI.color;
            // The plaque is drawn at 75% alpha; the lit overlay pulses between 0.55 and 1.0.
            GUI.color = new Color(1f, 1f, 1f, 0.75f);
            GUI.Box(plaque, string.Empty, skin.box);
            if (draining)
            {
                GUI.color = new Color(Amber.r, Amber.g, Amber.b, 0.55f + 0.45f * Pulse(3f));
                GUI.Box(plaque, string.Empty, lit);
            }

            // An empty bank dims the hourglass to 40%.
            GUI.color = seconds > 0 ? Color.white : new Color(1f, 1f, 1f, 0.4f);
            GUI.DrawTexture(TimeBankLayout.Icon(plaque, left), hourglass, ScaleMode.ScaleToFit);

            GUI.color = Color.white;
            // Integer division: a 1080-pixel screen gives a font size of 27.
            this.seconds.fontSize = Screen.height / 40;
            // Amber while draining, the skin's label colour while seconds remain, and grey at
            // zero.
            this.seconds.normal.textColor = draining ? Amber : seconds > 0 ? skin.label.normal.textColor : new Color(0.6f, 0.58f, 0.55f);
            GUI.Label(TimeBankLayout.Seconds(plaque, left), seconds.ToString(CultureInfo.InvariantCulture), this.seconds);
            GUI.color = tint;

            return plaque;
        }

        private void DrawExplanation(TimeBankClock bank, Rect plaque, bool left, string heading)
        {
            float height = Screen.height;
            float pad = TimeBankLayout.ExplanationPadding(height);
            title.fontSize = Mathf.RoundToInt(height / 48f);
            text.fontSize = Mathf.RoundToInt(height / 60f);

            // The box width does not depend on text height, so the box is measured with zero
            // height first; its width less the padding on both sides is the wrap width.
            float width = TimeBankLayout.Explanation(plaque, left, height, 0).width - 2f * pad;
            var headingContent = new GUIContent(heading);
            var prose = new GUIContent(bank.Explanation());
            float front = title.CalcHeight(headingContent, width), body = text.CalcHeight(prose, width);
            // The height passed in is the heading, half a pad of gap and the body; Explanation
            // adds a pad above and below. At height 1000, pad is 10 and the text width is 340 − 20
            // = 320.
            var area = TimeBankLayout.Explanation(plaque, left, height, front + pad * 0.5f + body);

            var tint = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.92f);
            GUI.Box(area, string.Empty, skin.box);
            GUI.color = tint;
            GUI.Label(new Rect(area.x + pad, area.y + pad, width, front), headingContent, title);
            GUI.Label(new Rect(area.x + pad, area.y + pad + front + pad * 0.5f, width, body), prose, text);
        }

        /// <summary>A pulse between 0 and 1 at the given speed.</summary>
        private static float Pulse(float speed) => 0.5f + 0.5f * Mathf.Sin(Time.realtimeSinceStartup * speed);

        private void Load()
        {
            if (bankLabel != null) return;
            bankLabel = Resources.Load<Texture2D>(Folder + "bank_label");
            hourglass = Resources.Load<Texture2D>(Folder + "hourglass");
            glow = Resources.Load<Texture2D>(Folder + "glow");
            // Each style copies skin.label, so changing its font or colour leaves the skin's own
            // label style untouched.
            seconds = new GUIStyle(skin.label) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
            title = new GUIStyle(skin.label) { alignment = TextAnchor.UpperLeft, wordWrap = true, fontStyle = FontStyle.Bold };
            title.normal.textColor = Amber;
            text = new GUIStyle(skin.label) { alignment = TextAnchor.UpperLeft, wordWrap = true };
            text.normal.textColor = new Color(0.94f, 0.9f, 0.82f);
        }
    }
}
