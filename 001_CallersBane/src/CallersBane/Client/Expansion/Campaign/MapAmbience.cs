/*
 * Sets up and animates the map's decorative layer: clouds, marsh mist and wisps, flickering lamps
 * and a few roaming creatures, each returned as MapSprite values for a renderer to draw. The
 * constructor scans the WorldMap once and stores the creature routes, the marsh cells and the wisp
 * anchor cells. The per-frame methods are pure functions of elapsed time over that stored state,
 * so the same time always yields the same sprites. Lift carries a bob or hover height, and Flies
 * reads it to tell airborne creatures from the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    public sealed class MapAmbience {
        public const string Folder = "Campaign/Sprites/Ambience/";
        public const string Glow = "Campaign/Sprites/Ambience/glow";
        public const string Wisp = "Campaign/Sprites/Ambience/wisp";
        public const string Mist = "Campaign/Sprites/Ambience/mist";
        public static readonly Vector2 Wind = new Vector2(0.12f, 0.02f);
        /// <summary>
        /// Land name whose open cells receive mist and wisps.
        /// </summary>
        public const string Marsh = "ilmire";
        public const int CloudCount = 7;
        public const int WispCount = 12;

        /// <summary>
        /// Upper bound on roamers, since each kind adds at most one; kinds whose land has no open
        /// cell are skipped.
        /// </summary>
        public static int CreatureCap { get { return Kinds.Length; } }

        private enum Motion { Walk, Hop, Fly }

        /// <summary>
        /// Picture name, land it keeps to, how it moves, and drawn size; the name also feeds Seed,
        /// which fixes the creature's home cell and clock offset.
        /// </summary>
        private static readonly (string name, string land, Motion move, float size)[] Kinds = {
            ("wolf", "khaile", Motion.Walk, 0.30f),
            ("bunny", "khaile", Motion.Hop, 0.20f),
            ("owl", "aescalon", Motion.Fly, 0.28f),
            ("fowl", "expanse", Motion.Walk, 0.32f),
            ("rat", "ilmire", Motion.Walk, 0.18f),
            ("bog-hound", "ilmire", Motion.Walk, 0.30f),
            ("gravehawk", "dyrra", Motion.Fly, 0.32f),
            ("gravelock", "dyrra", Motion.Walk, 0.30f),
        };

        private readonly Rect bounds;
        /// <summary>
        /// One entry per placed kind, holding its home and away cells and its name hash.
        /// </summary>
        private readonly List<(string picture, Motion move, float size, HexCell from, HexCell to, int seed)>
            roamers = new List<(string, Motion, float, HexCell, HexCell, int)>();
        /// <summary>
        /// Marsh cells that are neither mountains nor nodes; MistOn only draws on these.
        /// </summary>
        private readonly HashSet<HexCell> marsh;
        /// <summary>
        /// Open marsh cells chosen as wisp anchors, spread evenly through the marsh list.
        /// </summary>
        private readonly List<HexCell> wisps;

        public MapAmbience(WorldMap map) {
            if (map == null) throw new ArgumentNullException("map");
            bounds = map.Bounds;
            // Open cells grouped by land name, reused for creature homes and wisp anchors.
            Dictionary<string, List<HexCell>> open = map.Cells().Where(map.IsOpen)
                .GroupBy(map.LandAt).ToDictionary(g => g.Key, g => g.ToList());
            for (int i = 0; i < Kinds.Length; i++) {
                string name = Kinds[i].name, land = Kinds[i].land;
                Motion move = Kinds[i].move;
                float size = Kinds[i].size;
                List<HexCell> cells;
                if (!open.TryGetValue(land, out cells) || cells.Count == 0) continue;
                // Each creature keeps to its own land: a home cell picked from its name, and
                // a neighbouring open cell of the same land to roam to.
                int seed = Seed(name);
                // Seed is non-negative, so the index is in range; the same name over the same cell
                // order always picks the same home.
                HexCell home = cells[seed % cells.Count];
                // The first open neighbour on the same land becomes the far end; with none, away
                // equals home and a walker stays in place.
                HexCell away = HexGeometry.Neighbours(home).Where(n => map.IsOpen(n) && map.LandAt(n) == land)
                    .DefaultIfEmpty(home).First();
                roamers.Add((name, move, size, home, away, seed));
            }
            marsh = new HashSet<HexCell>(
                map.Cells().Where(c => map.LandAt(c) == Marsh && !map.IsMountain(c) && map.NodeAt(c) == null));
            List<HexCell> marshOpen;
            List<HexCell> source = open.TryGetValue(Marsh, out marshOpen) ? marshOpen : new List<HexCell>();
            // Takes min(12, n) cells at indices i*n/k; for n = 30, k = 12 this gives 0, 2, 5, 7,
            // 10, 12, 15, 17, 20, 22, 25, 27. With no marsh there are no wisps.
            wisps = Enumerable.Range(0, Math.Min(WispCount, source.Count))
                .Select(i => source[i * source.Count / Math.Max(1, Math.Min(WispCount, source.Count))]).ToList();
        }

        // Only dwellings and places of trade carry lamps.
        public static bool IsLit(string kind) {
            // Exact, case-sensitive comparison against the listed kinds.
            return kind == "HOME" || kind == "CITY" || kind == "TOWN" || kind == "CAMP"
                || kind == "MERCHANT" || kind == "TAVERN";
        }

        public static float Flicker(int seed, float time) {
            // Only the low 16 bits of the seed set the phase, so nearby seeds give distinct but
            // bounded offsets.
            float phase = (seed & 0xFFFF) * 0.013f;
            float wave = 0.6f * Mathf.Sin(time * 7.3f + phase) + 0.4f * Mathf.Sin(time * 13.1f + phase * 2.1f);
            // The weights 0.6 and 0.4 keep wave in [-1, 1], so the result already runs from 0.55
            // to 1.0 and the clamp only guards rounding.
            return Mathf.Clamp(0.775f + 0.225f * wave, 0.55f, 1f);
        }

        public static IEnumerable<MapSprite> LightsOn(HexCell cell, float time) {
            Vector2 face = HexGeometry.FaceCentre(cell);
            // Two lamps per cell, each with its own seed so they flicker out of step; the cell is
            // not checked against IsLit here.
            for (int lamp = 0; lamp < 2; lamp++) {
                float flame = Flicker(cell.Col * 31 + cell.Row * 17 + lamp * 7, time);
                Vector2 at = face + new Vector2(lamp == 0 ? -0.14f : 0.16f, -0.22f - 0.08f * lamp);
                // Size follows the flame: at flame 1 it is 0.34 × 1.1 = 0.374, at 0.55 about 0.32.
                // Alpha is 0.55 × flame.
                yield return new MapSprite(Glow, at, 0.34f * (0.75f + 0.35f * flame), 0.55f * flame, false, 0f, cell);
            }
        }

        public MapSprite MistOn(HexCell cell, float time) {
            // Null means no mist, so callers must handle a missing sprite.
            if (!marsh.Contains(cell)) return null;
            float phase = (cell.Col * 7 + cell.Row * 13) * 0.37f;
            Vector2 at = HexGeometry.FaceCentre(cell) + new Vector2(0.18f * Mathf.Sin(time * 0.07f + phase), -0.04f);
            // A slow sideways sway of up to 0.18, with alpha swinging between 0.20 and 0.44.
            return new MapSprite(Mist, at, 1.8f, 0.32f + 0.12f * Mathf.Sin(time * 0.25f + phase), false, 0f, cell);
        }

        public IReadOnlyList<MapSprite> WispsAt(float time) {
            var result = new List<MapSprite>(wisps.Count);
            for (int i = 0; i < wisps.Count; i++) {
                // A phase of 1.7 per wisp keeps the wisps out of step with each other.
                float phase = i * 1.7f;
                Vector2 drift = HexGeometry.FaceCentre(wisps[i])
                    + new Vector2(0.35f * Mathf.Sin(time * 0.37f + phase), 0.16f * Mathf.Sin(time * 0.53f + phase * 2f));
                float shift = 0.30f + 0.08f * Mathf.Sin(time * 0.8f + phase);
                // Clamping the sine at zero holds each wisp at its faintest, 0.15, for half of
                // every cycle; at its peak it reaches 0.70.
                float fade = 0.15f + 0.55f * Mathf.Max(0f, Mathf.Sin(time * 0.45f + phase));
                // The shift, between 0.22 and 0.38, goes into Lift, which stays under the 0.5 that
                // Flies counts as flying.
                result.Add(new MapSprite(Wisp, drift, 0.2f, fade, false, shift, wisps[i]));
            }
            return result;
        }

        /// <summary>
        /// The clouds, drifting with the wind over the whole map; one that leaves it comes in
        /// again on the other side. Their places are spread by the golden ratio so they never line
        /// up.
        /// </summary>
        public IReadOnlyList<MapSprite> CloudsAt(float time) {
            var result = new List<MapSprite>(CloudCount);
            // A floor of 1 keeps the division below finite when the bounds are empty.
            float width = Mathf.Max(1f, bounds.width), height = Mathf.Max(1f, bounds.height);
            for (int i = 0; i < CloudCount; i++) {
                // Wind speed divided by width turns map units per second into a fraction of the
                // map, which Wrap folds back into [0, 1).
                float x = Wrap(i * 0.618f + Wind.x * time / width);
                float y = Wrap(i * 0.382f + 0.1f + Wind.y * time / height);
                result.Add(new MapSprite(Folder + "cloud", new Vector2(bounds.x + x * width, bounds.y + y * height),
                    2.4f + (i % 3) * 0.8f, 1f, i % 2 == 1));
            }
            return result;
        }

        /// <summary>
        /// Returns the fractional part, also for negatives: -0.25 becomes 0.75.
        /// </summary>
        private static float Wrap(float v) {
            return v - Mathf.FloorToInt(v);
        }

        public IReadOnlyList<MapSprite> CreaturesAt(float time) {
            var result = new List<MapSprite>(roamers.Count);
            foreach (var (picture, motion, size, home, away, seed) in roamers) {
                // The seed's low byte shifts each creature's clock by 0 to 25.5 seconds, so the
                // creatures do not move in step.
                float clock = time + (seed & 0xFF) * 0.1f;
                Vector2 home_at = HexGeometry.FaceCentre(home), away_at = HexGeometry.FaceCentre(away);
                string path = "Campaign/Sprites/" + picture;
                switch (motion) {
                case Motion.Walk: {
                    // A 16-second cycle: out over 0–5, rest at away until 8, back over 8–13, rest
                    // at home until 16. At phase 10, homeward is 0.4, so step is 0.6.
                    float phase = Mod(clock, 16f);
                    float outward = Mathf.Clamp01(phase / 5f), homeward = Mathf.Clamp01((phase - 8f) / 5f);
                    float step = phase < 8f ? outward : 1f - homeward;
                    Vector2 at = Vector2.Lerp(home_at, away_at, Mathf.SmoothStep(0f, 1f, step)) + new Vector2(0.12f, 0.06f);
                    // Mirror is set while heading toward larger x.
                    bool faces = phase < 8f ? away_at.x > home_at.x : home_at.x > away_at.x;
                    // A small bob, at most 0.025, only during the two moving stretches.
                    float stride = (phase < 5f || (phase >= 8f && phase < 13f))
                        ? Mathf.Abs(Mathf.Sin(clock * 9f)) * 0.025f : 0f;
                    HexCell place = step < 0.5f ? home : away;
                    // The sprite belongs to the nearer end cell, but while moving between rows it
                    // belongs to the end with the larger row.
                    if (step > 0f && step < 1f && home.Row != away.Row) place = home.Row > away.Row ? home : away;
                    result.Add(new MapSprite(path, at, size, 1f, faces, stride, place));
                    break;
                }
                case Motion.Hop: {
                    float phase = Mod(clock, 3f);
                    // The direction flips every 3-second cycle, so the creature hops back and
                    // forth.
                    float dash = Mathf.FloorToInt(clock / 3f) % 2 == 0 ? -0.10f : 0.10f;
                    // During the first 0.4 seconds it darts across 0.2 with an arc peaking at 0.07
                    // at 0.2 seconds, then rests until the cycle ends.
                    float arc = phase < 0.4f ? Mathf.Sin(phase / 0.4f * Mathf.PI) * 0.07f : 0f;
                    float dart = Mathf.Clamp01(phase / 0.4f);
                    Vector2 at = home_at + new Vector2(Mathf.Lerp(-dash, dash, dart), 0.08f);
                    result.Add(new MapSprite(path, at, size, 1f, dash > 0f, arc, home));
                    break;
                }
                default: {
                    // Flyers circle home on a 0.9 by 0.35 ellipse, taking 22 seconds per lap.
                    float angle = clock * (2f * Mathf.PI / 22f);
                    Vector2 at = home_at + new Vector2(Mathf.Cos(angle) * 0.9f, Mathf.Sin(angle) * 0.35f);
                    // The x velocity of the ellipse is proportional to -sin(angle), so the sprite
                    // is mirrored while moving toward larger x.
                    bool faces = -Mathf.Sin(angle) > 0f;
                    // Lift stays between 0.85 and 0.95, above the Flies threshold.
                    result.Add(new MapSprite(path, at, size, 1f, faces, 0.9f + 0.05f * Mathf.Sin(clock * 1.3f), home));
                    break;
                }
                }
            }
            return result;
        }

        /// <summary>
        /// The 0.5 threshold separates flyers (at least 0.85) from walker bobs (up to 0.025), hops
        /// (up to 0.07), wisps (up to 0.38) and lift-0 sprites.
        /// </summary>
        public static bool Flies(MapSprite creature) { return creature != null && creature.Lift >= 0.5f; }

        /// <summary>
        /// Gives a non-negative remainder even for negative values: Mod(-1, 16) is 15.
        /// </summary>
        private static float Mod(float value, float range) { return ((value % range) + range) % range; }

        private static int Seed(string name) {
            // A multiply-xor hash over the characters; unchecked lets the multiply wrap, and the
            // mask clears the sign bit.
            unchecked {
                uint hash = 2166136261;
                foreach (char c in name) { hash ^= c; hash *= 16777619; }
                return (int)(hash & 0x7FFFFFFF);
            }
        }
    }
}
