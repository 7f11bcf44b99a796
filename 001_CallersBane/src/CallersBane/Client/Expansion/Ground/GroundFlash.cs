using UnityEngine;

namespace CallersBane.Client.Expansion.Ground
{
    /// <summary>
    /// The ground under one grid cell, lit up as what is going to strike it and kept lit, pulsing,
    /// until it is struck — <see cref="Warn"/> marks it with a colour, <see cref="Strike"/> flares
    /// it with a colour after a delay and lets it fade out.
    /// </summary>
    public sealed class GroundFlash : MonoBehaviour
    {
        /// <summary>What the ground is warned with.</summary>
        public static readonly Color Hazard = new Color(1f, 0.30f, 0.25f);

        /// <summary>A gold flash.</summary>
        public static readonly Color Blessing = new Color(1f, 0.85f, 0.35f);

        /// <summary>How long the strike, after its delay, takes to put out.</summary>
        public const float StrikeSeconds = 0.6f;

        private Material material;
        private Color warning, flare;
        /// <summary>
        /// A negative value means no strike is coming and the warning is shown.
        /// </summary>
        private float struckAt = -1f;

        /// <summary>What is going to strike this cell, on it until the strike comes.</summary>
        public static void Warn(Tile tile, Color warning)
        {
            var flash = On(tile);
            flash.warning = warning;
            // A new warning cancels any strike pending on the cell.
            flash.struckAt = -1f;
        }

        /// <summary>What struck the cell, shown after the given delay.</summary>
        public static void Strike(Tile tile, Color flare, float delay)
        {
            var flash = On(tile);
            flash.flare = flare;
            // The strike's time may lie ahead; until then Update keeps showing the warning.
            flash.struckAt = Time.time + delay;
        }

        private static GroundFlash On(Tile tile)
        {
            var cell = tile.getReference();
            // One flash per cell, reused by later warnings and strikes.
            var flash = cell.GetComponentInChildren<GroundFlash>();
            if (flash != null) return flash;

            var child = PrimitiveFactory.createPlane(false);
            child.name = "ground";
            child.transform.SetParent(cell.transform, false);
            var material = new Material(ResourceManager.LoadShader("Scrolls/Unlit/Transparent"))
            {
                mainTexture = ResourceManager.LoadTexture("BattleMode/Tiles/HexHover/1"),
                renderQueue = 3901
            };
            child.GetComponent<Renderer>().material = material;
            flash = child.AddComponent<GroundFlash>();
            flash.material = material;
            // A cell struck without a warning still pulses in the hazard colour until its delay
            // runs out.
            flash.warning = Hazard;
            return flash;
        }

        private void Update()
        {
            // Progress through the fade: below 0 before the strike, 1 when it is out.
            float struck = struckAt < 0f ? -1f : (Time.time - struckAt) / StrikeSeconds;
            if (struck < 0f)
            {
                // Waiting for the strike: the warning pulses.
                material.color = new Color(warning.r, warning.g, warning.b, 0.25f + 0.15f * Mathf.Sin(Time.time * 5f));
            }
            else if (struck >= 1f)
            {
                // Removes the plane and so the flash; the next call on the cell builds a new one.
                Destroy(gameObject);
            }
            else
            {
                material.color = new Color(flare.r, flare.g, flare.b, 1f - struck);
            }
        }

        /// <summary>
        /// The material was made for this flash alone, so it goes with it.
        /// </summary>
        private void OnDestroy() => Destroy(material);
    }
}
