using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Tournament
{
    /// <summary>
    /// Draws an avatar's tooth necklace over the avatar: the cord, then the teeth on it.
    /// </summary>
    public sealed class NecklaceLayer
    {
        private const string Path = "Tournament/Necklace/";

        private readonly List<string> teeth;
        private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        // Never more than ten teeth hang.
        public NecklaceLayer(IEnumerable<string> teeth)
        {
            // A null list counts as no teeth; anything past Slots is dropped so the layout never
            // has to place more than it has slots for.
            this.teeth = new List<string>(teeth ?? new string[0]);
            if (this.teeth.Count > NecklaceLayout.Slots)
            {
                this.teeth.RemoveRange(NecklaceLayout.Slots, this.teeth.Count - NecklaceLayout.Slots);
            }
        }

        public bool IsEmpty => teeth.Count == 0;

        /// <summary>
        /// Draws cord and teeth over the avatar drawn in <paramref name="avatarRect"/>,
        /// mirrored when the avatar faces the other way.
        /// </summary>
        public void Draw(Gui.IGui gui, Rect avatarRect, string set, float yOffset, bool headingLeft)
        {
            if (IsEmpty)
            {
                return;
            }

            // A negative width in the texture coordinates flips the picture horizontally when the
            // avatar faces right.
            Rect texCoords = new Rect(headingLeft ? 0.0f : 1.0f, 0.0f, headingLeft ? 1.0f : -1.0f, 1.0f);
            DrawShare(gui, Texture(NecklaceLayout.CordPicture(set)),
                NecklaceLayout.Cord(set), avatarRect, yOffset, headingLeft, texCoords);

            // Back to front, so the front tooth is drawn last.
            List<Rect> shares = NecklaceLayout.Teeth(set, teeth.Count);
            for (int i = shares.Count - 1; i >= 0; i--)
            {
                // Tooth names are lower-cased into the resource name; a tooth whose texture is
                // missing is skipped by DrawShare.
                DrawShare(gui, Texture("tooth_" + teeth[i].ToLowerInvariant()), shares[i], avatarRect, yOffset, headingLeft, texCoords);
            }
        }

        private static void DrawShare(Gui.IGui gui, Texture2D texture, Rect share, Rect avatarRect, float yOffset, bool headingLeft, Rect texCoords)
        {
            if (texture == null)
            {
                return;
            }

            // Shares are written for the left-facing avatar; mirror them otherwise.
            if (!headingLeft)
            {
                // Mirrors the rect around the centre of the canvas. For example, x 0.4 and width
                // 0.1 become x 0.5.
                share.x = 1.0f - share.width - share.x;
            }

            gui.DrawTextureWithTexCoords(new Rect(
                avatarRect.x + share.x * avatarRect.width,
                avatarRect.y + yOffset + share.y * avatarRect.height,
                share.width * avatarRect.width,
                share.height * avatarRect.height), texture, texCoords);
        }

        private Texture2D Texture(string name)
        {
            if (!textures.TryGetValue(name, out Texture2D texture))
            {
                // A null result is cached too, so a missing resource is looked up only once.
                textures[name] = texture = Resources.Load<Texture2D>(Path + name);
            }
            return texture;
        }
    }

    /// <summary>
    /// The geometry of the necklace for the two body sets, as shares of the avatar's
    /// canvas.
    /// </summary>
    public static class NecklaceLayout
    {
        // The canvas the cord and teeth are measured on.
        public const float CanvasWidth = 567.0f;
        public const float CanvasHeight = 991.0f;
        public const int Slots = 10;

        // Steps the cord is sampled in.
        private const int Samples = 400;

        // The cubic Bezier curves that the teeth ride.
        private static readonly Vector2[] MaleCurve = { new Vector2(250, 260), new Vector2(262, 340), new Vector2(334, 326), new Vector2(332, 234) };
        private static readonly Vector2[] FemaleCurve = { new Vector2(248, 262), new Vector2(254, 330), new Vector2(318, 322), new Vector2(324, 256) };

        // Where the cord picture sits, and the size of one tooth, on the canvas.
        private static readonly Rect MaleCord = new Rect(246, 230, 91, 87);
        private static readonly Rect FemaleCord = new Rect(244, 252, 84, 62);
        private static readonly Vector2 MaleTooth = new Vector2(22, 42);
        private static readonly Vector2 FemaleTooth = new Vector2(19, 37);

        private static bool IsFemale(string set)
        {
            // Any set other than this one gets the male geometry.
            return set == "FEMALE_1";
        }

        public static string CordPicture(string set)
        {
            return IsFemale(set) ? "cord_female_1" : "cord_male_1";
        }

        public static Rect Cord(string set)
        {
            return Share(IsFemale(set) ? FemaleCord : MaleCord);
        }

        public static Vector2 PointOnCord(string set, float t)
        {
            Vector2[] curve = IsFemale(set) ? FemaleCurve : MaleCurve;
            float u = 1.0f - t;
            // Standard cubic Bezier in Bernstein form; t runs from 0 to 1, and the points are
            // canvas pixels with y going down.
            return u * u * u * curve[0] + 3.0f * u * u * t * curve[1] + 3.0f * u * t * t * curve[2] + t * t * t * curve[3];
        }

        /// <summary>
        /// Shares for a hanging of that many teeth: the front one at the lowest point of
        /// the cord, the rest alternating out to either side of it, evenly spaced along
        /// the cord.
        /// </summary>
        public static List<Rect> Teeth(string set, int count)
        {
            Vector2 size = IsFemale(set) ? FemaleTooth : MaleTooth;
            Vector2[] points = new Vector2[Samples + 1];
            float[] distance = new float[Samples + 1];
            // The lowest point of the curve, where the front tooth hangs.
            int apex = 0;
            for (int i = 0; i <= Samples; i++)
            {
                points[i] = PointOnCord(set, i / (float)Samples);
                distance[i] = i == 0 ? 0.0f : distance[i - 1] + Vector2.Distance(points[i - 1], points[i]);
                // With y going down, the largest y is the lowest point of the cord.
                if (points[i].y > points[apex].y)
                {
                    apex = i;
                }
            }

            int n = Mathf.Min(count, Slots);
            // Teeth after the front one alternate, right first. For 4 teeth that gives right 2 and
            // left 1; for 1 tooth both are 0.
            int right = n / 2;
            int left = (n - 1) / 2;

            // The ends of the stretch the teeth may take; the spacing shrinks to fit.
            float low = distance[72];
            float high = distance[344];
            float pitch = size.x * 0.8f;
            if (right > 0)
            {
                // Shrinks the spacing so the outermost tooth on each side still fits between the
                // apex and its end.
                pitch = Mathf.Min(pitch, (high - distance[apex]) / right);
            }

            if (left > 0)
            {
                pitch = Mathf.Min(pitch, (distance[apex] - low) / left);
            }

            List<Rect> shares = new List<Rect>();
            for (int i = 0; i < n; i++)
            {
                int sign = i == 0 ? 0 : (i % 2 == 1 ? 1 : -1);
                // Odd i goes right and even i goes left, each at distance ceil(i/2) pitches. For
                // example, i = 3 sits 2 pitches to the right.
                float wanted = Mathf.Clamp(distance[apex] + sign * ((i + 1) / 2) * pitch, low, high);
                int j = apex;
                // Walks to the first sample at or past the wanted arc length, then back to the
                // last one not past it, so the tooth lands on a sample at or just before it.
                while (j < Samples && distance[j] < wanted)
                {
                    j++;
                }

                while (j > 0 && distance[j] > wanted)
                {
                    j--;
                }

                Vector2 point = points[j];
                // The tooth hangs from a point 43% across and 6% down its own picture.
                shares.Add(Share(new Rect(point.x - size.x * 0.43f, point.y - size.y * 0.06f, size.x, size.y)));
            }
            return shares;
        }

        public static string SetOf(string bodyFilename)
        {
            // Only bodies under "female_1/" count as the female set; null and everything else give
            // MALE_1.
            return bodyFilename != null && bodyFilename.ToLowerInvariant().StartsWith("female_1/") ? "FEMALE_1" : "MALE_1";
        }

        private static Rect Share(Rect canvas)
        {
            return new Rect(canvas.x / CanvasWidth, canvas.y / CanvasHeight, canvas.width / CanvasWidth, canvas.height / CanvasHeight);
        }
    }
}
