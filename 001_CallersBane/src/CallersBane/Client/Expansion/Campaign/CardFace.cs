/*
 * Card lookups and drawing shared by the campaign panels. Type filters the card type manager's
 * result so that an unknown id gives null. The name, stat line, gem and drawing helpers all go
 * through Type, so an unknown card falls back to a placeholder name, an empty line, no gem or no
 * image. Both Portrait overloads and Draw fit a 4:3 image into the area, centred horizontally
 * against its top edge. The portraits restore GUI.color after dimming.
 */
using System.Linq;
using CallersBane.Client.Expansion.Tournament;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    internal static class CardFace
    {
        // Null for an id the manager does not know, also when it hands back a type of another id.
        public static CardType Type(int typeId)
        {
            CardType type = CardTypeManager.getInstance()?.get(typeId);
            return type != null && type.id == typeId ? type : null;
        }

        // Null when the name is not known.
        public static CardType ByName(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            CardType type = CardTypeManager.getInstance()?.get(name);
            // An id of 0 is treated as not found.
            return type != null && type.id != 0 ? type : null;
        }

        public static Texture Painted(string speaker, params string[] moods)
        {
            if (string.IsNullOrEmpty(speaker)) return null;
            // Moods are tried in order and the first face found wins; empty moods are skipped, and
            // finding none gives null.
            foreach (string mood in moods)
            {
                if (string.IsNullOrEmpty(mood)) continue;
                Texture2D face = Resources.Load<Texture2D>("Campaign/Faces/" + SpokenLine.FaceName(speaker, mood));
                if (face != null) return face;
            }
            return null;
        }

        // A speaker with a painted face is drawn with it; otherwise the card's own image is used.
        public static Rect Portrait(Rect area, string speaker, CardType card, bool dim = false)
        {
            Texture face = Painted(speaker, "neutral", "taunt");
            if (face == null) return Portrait(area, card, dim);

            // The portrait is as large as the area allows at 4:3. Example: an area 300 wide and
            // 150 high gives 200 by 150, centred with 50 on each side.
            float dimension = Mathf.Min(area.width, area.height * 4f / 3f);
            float height = dimension * 0.75f;
            Rect rect = new Rect(area.x + (area.width - dimension) / 2f, area.y, dimension, height);
            // A gold frame extends 2 pixels past the image on every side and is fainter when
            // dimmed.
            PanelStyles.Fill(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, rect.height + 4f), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, dim ? 0.3f : 0.7f));

            Color was = GUI.color;
            GUI.color = dim ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
            // Texture coordinates start at the bottom, so a band three quarters of the face's
            // height, starting a fifth up, fills the rect.
            GUI.DrawTextureWithTexCoords(rect, face, new Rect(0f, 0.2f, 1f, 0.75f));
            GUI.color = was;
            return rect;
        }

        public static Rect Portrait(Rect area, CardType type, bool dim = false)
        {
            // An unknown type draws nothing and returns a zero-size rect at the area's corner.
            if (type == null) return new Rect(area.x, area.y, 0f, 0f);

            // A card with id 0 wraps the type only so its image name can be looked up.
            Texture image = App.AssetLoader.LoadCardImage(new Card(0L, type).getCardImage());
            float width = Mathf.Min(area.width, area.height * 4f / 3f);
            float height = width * 0.75f;
            Rect rect = new Rect(area.x + (area.width - width) / 2f, area.y, width, height);
            PanelStyles.Fill(new Rect(rect.x - 2f, rect.y - 2f, rect.width + 4f, rect.height + 4f), new Color(PanelStyles.Gold.r, PanelStyles.Gold.g, PanelStyles.Gold.b, dim ? 0.3f : 0.7f));

            if (image != null)
            {
                Color was = GUI.color;
                GUI.color = dim ? new Color(0.5f, 0.5f, 0.5f) : Color.white;
                GUI.DrawTexture(rect, image, ScaleMode.StretchToFill);
                GUI.color = was;
            }
            return rect;
        }

        public static string Name(int typeId)
        {
            // Unknown ids show as "Scroll " followed by the id.
            return Type(typeId)?.name ?? "Scroll " + typeId;
        }

        public static string Line(int typeId)
        {
            CardType type = Type(typeId);
            if (type == null) return "";
            // Stats appear only for creatures and structures, and a negative ac shows as "-".
            // Example: a creature costing 3 with 2, 1 and 4 gives "3   creature   2 / 1 / 4".
            string stats = type.kind == CardType.Kind.CREATURE || type.kind == CardType.Kind.STRUCTURE
                ? "   " + type.ap + " / " + (type.ac < 0 ? "-" : type.ac.ToString()) + " / " + type.hp
                : "";
            return type.getCost() + "   " + type.kind.ToString().ToLowerInvariant() + stats;
        }

        public static Texture Gem(int typeId)
        {
            CardType type = Type(typeId);
            return type == null ? null : ResourceIcon.Gem(type.getResource());
        }

        // The card's image with its name and cost line below it. Returns the height consumed, so a
        // stop's description can be laid out beneath.
        public static float Draw(Rect area, int typeId, PanelStyles styles)
        {
            CardType type = Type(typeId);
            const float Aspect = 4f / 3f;
            // Example: an area 200 wide and 400 high gives an image 150 high, the smaller of 150
            // and 240, and 200 wide.
            float height = Mathf.Min(area.width * 0.75f, area.height * 0.6f);
            float width = height * Aspect;
            if (type != null)
            {
                Texture image = App.AssetLoader.LoadCardImage(new Card(0L, type).getCardImage());
                if (image != null) GUI.DrawTexture(new Rect(area.x + (area.width - width) / 2f, area.y, width, height), image, ScaleMode.StretchToFill);
            }

            float y = area.y + height + Screen.height * 0.008f;
            float line = PanelStyles.LineHeight(styles.Heading);
            GUI.Label(new Rect(area.x, y, area.width, line), Name(typeId), styles.Heading);
            y += line;
            GUI.Label(new Rect(area.x, y, area.width, PanelStyles.LineHeight(styles.Dim)), new GUIContent(Line(typeId), Gem(typeId)), styles.Dim);
            y += PanelStyles.LineHeight(styles.Dim) + Screen.height * 0.004f;
            // The description gets the room left below, and its drawn height is added to y.
            if (type != null && !string.IsNullOrEmpty(type.description))
                y += styles.Paragraph(new Rect(area.x, y, area.width, area.yMax - y), type.description, styles.DimText);
            return y - area.y;
        }
    }
}
