using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The stage's sounds and its one generated texture.
    /// </summary>
    internal sealed class MomentEffects
    {
        /// <summary>
        /// The tier digit is appended, e.g. tier 5 clamps to 3 and gives "fanfare_tier_03".
        /// </summary>
        public const string Fanfare = "Sounds/hyperduck/fanfare_tier_0";
        public const string ScrollAppears = "Sounds/scroll_purchase_01";
        public const string Upgrade = "Sounds/scroll_craft";
        public const string Victory = "Sounds/hyperduck/UI/ui_victory";
        public const string Defeat = "Sounds/hyperduck/UI/ui_defeat";
        public const string Impact = "Sounds/hyperduck/impact_idol";
        public const string Found = "Sounds/hyperduck/UI/ui_notification_important";
        public const string Notice = "Sounds/hyperduck/UI/ui_notification";
        public const string CoinsEnd = "Sounds/hyperduck/UI/ui_coin_tally_end";
        const string CoinsLoop = "Sounds/hyperduck/UI/ui_coin_tally_loop";

        /// <summary>The tier is clamped to 0..3.</summary>
        public static void PlayFanfare(int tier)
        {
            Play(Fanfare + Mathf.Clamp(tier, 0, 3));
        }

        public static void Play(string sound)
        {
            App.AudioScript?.PlaySFX(sound);
        }

        /// <summary>
        /// Guards StartCounting and StopCounting so each count starts and stops the loop once.
        /// </summary>
        private bool counting;

        /// <summary>
        /// Starts the looped tally sound for the gold count-up, once per count.
        /// </summary>
        public void StartCounting()
        {
            if (counting || App.AudioScript == null) return;
            counting = true;
            App.AudioScript.PlaySFX(CoinsLoop, true);
        }

        /// <summary>Stops the tally loop, with the closing chime if asked.</summary>
        public void StopCounting(bool chime)
        {
            // A stop with no count running plays no chime.
            if (!counting) return;
            counting = false;
            App.AudioScript?.StopSound(CoinsLoop, false);
            if (chime) Play(CoinsEnd);
        }

        /// <summary>
        /// A full release: stops a running count-up without its chime and
        /// destroys the generated texture.
        /// </summary>
        public void Release()
        {
            StopCounting(false);
            // A generated Texture2D is not freed with its owner and needs Object.Destroy.
            if (rays != null) Object.Destroy(rays);
            rays = null;
        }

        const int RaysSize = 256;
        const int RaysCount = 14;

        /// <summary>
        /// Built on first read of Rays and reused until Release.
        /// </summary>
        Texture2D rays;

        /// <summary>
        /// The radial ray pattern, drawn once into a white RGBA texture with
        /// its opacity in the alpha channel.
        /// </summary>
        public Texture Rays => rays != null ? rays : rays = DrawRays();

        private static Texture2D DrawRays()
        {
            var texture = new Texture2D(RaysSize, RaysSize, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
            };
            var pixels = new Color32[RaysSize * RaysSize];
            var half = RaysSize / 2f;
            for (var y = 0; y < RaysSize; y++)
            {
                for (var x = 0; x < RaysSize; x++)
                {
                    // Pixel centres mapped to -1..1, so d is 1 at the edge midpoints and above 1
                    // in the corners.
                    var u = (x + 0.5f - half) / half;
                    var v = (y + 0.5f - half) / half;
                    var d = Mathf.Sqrt(u * u + v * v);
                    // Even beams from the centre, fading outwards, with a bright core.
                    var beams = Mathf.Pow(0.5f + 0.5f * Mathf.Cos(Mathf.Atan2(v, u) * RaysCount), 4f);
                    var heart = Mathf.Clamp01(1f - d);
                    // The core term fades to 0 at a third of the radius; past d = 1 alpha is 0.
                    var alpha = Mathf.Clamp01((beams * 0.85f + 0.15f) * heart * heart
                        + Mathf.Clamp01(1f - d * 3f) * 0.6f);
                    pixels[y * RaysSize + x] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }
            // Apply uploads the pixels to the GPU; without it the texture draws blank.
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }
    }
}
