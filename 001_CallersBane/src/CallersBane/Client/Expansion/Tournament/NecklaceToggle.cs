using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    // A checkbox with a label, on the profile page only. The owner of a necklace starts
    // with it shown unless they hid it, and may switch it off; the choice is passed on
    // to the tournament hub.
    public sealed class NecklaceToggle
    {
        private string[] teeth;
        private bool shown, own;
        private Avatar avatar;
        private GUISkin skin;
        private GUIStyle labelStyle;

        public void Show(Avatar avatar, ProfilePageInfoMessage page, bool isSelf)
        {
            this.avatar = avatar;
            // Your own page with teeth makes you the owner, who uses the page's teeth and hidden
            // flag; for anyone else, the avatar's necklace is shown whenever one is present.
            own = isSelf && page.teeth != null && page.teeth.Length > 0;
            teeth = own ? page.teeth : page.avatar?.necklace;
            shown = own ? !page.necklaceHidden : teeth != null;
            // The avatar may be null, in which case nothing is worn and Draw does nothing.
            avatar?.SetNecklace(shown ? teeth : null);
        }

        // Only on your own page; the label toggles as well as the box.
        public void Draw(Rect rect)
        {
            if (!own || avatar == null)
            {
                return;
            }

            if (skin == null)
            {
                skin = (GUISkin)ResourceManager.Load("_GUISkins/RegularUI");
                labelStyle = new GUIStyle(skin.label) { alignment = TextAnchor.MiddleLeft, wordWrap = false };
            }

            // Screen-proportional like every other tournament control.
            labelStyle.fontSize = Mathf.Max(10, Screen.height / 50);

            Rect box = new Rect(rect.x, rect.y + rect.height * 0.15f, rect.height * 0.7f, rect.height * 0.7f);
            // The label starts a quarter of the row height past the box and is wider than the
            // rect, so the text is not clipped.
            Rect label = new Rect(box.xMax + rect.height * 0.25f, rect.y, rect.width * 1.4f, rect.height);

            bool ticked = shown;
            bool changed = new Checkbox(box, skin).Draw(ref ticked);
            if (GUI.Button(label, "Show tooth necklace", labelStyle))
            {
                App.AudioScript.PlaySFX("Sounds/pelrerex/UI/ui_button_click");
                ticked = !ticked;
                changed = true;
            }
            // A change is applied to the avatar at once and also sent to the hub; with no hub, the
            // choice stays local to this page.
            if (changed)
            {
                shown = ticked;
                avatar.SetNecklace(shown ? teeth : null);

                TournamentHub hub = TournamentHooks.Hub;
                if (hub != null)
                {
                    hub.SetNecklaceHidden(!shown);
                }
            }
        }
    }
}
