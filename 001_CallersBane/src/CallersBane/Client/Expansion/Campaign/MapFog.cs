/*
 * Works out which hexes the player may see and renders a soft veil texture over the rest. Of turns
 * visited and seen nodes into lift sources of radius 2 and 1, and each qualifying road into
 * radius-0 sources on every cell of its path. The constructor expands those sources into a set of
 * lifted cells. Veil rasterises that set into a row-major float grid: it knocks out ellipses,
 * grows the veil back over their rims, and box-blurs the result into a soft edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign {
    public sealed class MapFog {
        public const float PixelsAcross = 10f, PixelsDown = 20f;
        public const float FalloffAcross = 0.5f, FalloffDown = 0.25f;
        public const float LeanAcross = 0.15f, LeanDown = 0.05f;
        // Scales the blurred veil before clamping, so the nearly veiled fringe reaches full
        // veil and the lift's edge tightens, while the knockout stays at zero.
        public const float Steepness = 1.1f;

        public static MapFog Of(WorldMap map, IEnumerable<CampaignNode> nodes) {
            var byId = new Dictionary<string, CampaignNode>();
            // Nodes are keyed by id, so a repeated id keeps the last node; a null list gives no
            // nodes.
            foreach (var node in nodes ?? new CampaignNode[0]) byId[node.id] = node;
            var sources = new List<KeyValuePair<HexCell, int>>();
            foreach (var node in byId.Values) {
                HexCell cell;
                if (!map.NodeCells.TryGetValue(node.id, out cell)) continue;
                if (node.visited || node.seen) sources.Add(new KeyValuePair<HexCell, int>(cell, node.visited ? 2 : 1));
            }
            // A road opens once one of the places it joins is visited and both are known:
            // a track into a veiled hamlet should not betray the hamlet.
            foreach (var route in map.Legs.Concat(map.SeaRoutes)) {
                CampaignNode from, to;
                if (!byId.TryGetValue(route.From, out from) || !byId.TryGetValue(route.To, out to)) continue;
                if (!from.visited && !to.visited) continue;
                if (!from.visited && !from.seen) continue;
                if (!to.visited && !to.seen) continue;
                // Radius 0 lifts only the path cells themselves.
                foreach (var cell in route.Path) sources.Add(new KeyValuePair<HexCell, int>(cell, 0));
            }
            return new MapFog(sources);
        }

        readonly HashSet<HexCell> lifted = new HashSet<HexCell>();
        public MapFog(IEnumerable<KeyValuePair<HexCell, int>> sources) {
            foreach (var source in sources ?? new KeyValuePair<HexCell, int>[0]) {
                var cell = source.Key; int range = source.Value;
                // The candidate box is one column wider on each side than the range; Distance then
                // keeps only cells truly within range, and duplicates collapse in the set.
                for (int row = cell.Row - range; row <= cell.Row + range; row++)
                    for (int col = cell.Col - range - 1; col <= cell.Col + range + 1; col++) {
                        var c = new HexCell(col, row);
                        if (HexGeometry.Distance(c, cell) <= range) lifted.Add(c);
                    }
            }
        }

        public bool IsLifted(HexCell cell) { return lifted.Contains(cell); }

        /// <summary>
        /// A road cell shows if it or any of the cells it joins is lifted; null joins count as
        /// none.
        /// </summary>
        public bool ShowsRoad(HexCell cell, IEnumerable<HexCell> joins) {
            if (lifted.Contains(cell)) return true;
            foreach (var other in joins ?? new HexCell[0]) if (lifted.Contains(other)) return true;
            return false;
        }

        // The veil is 1 where nothing has been seen and 0 on a lifted hex itself, with a
        // blurred edge in between.
        public static Vector2Int VeilSize(Rect bounds) {
            // Ten texels per map unit across and twenty down, at least one each way. Bounds of
            // 12.3 by 8 give 123 by 160.
            return new Vector2Int(Mathf.Max(1, Mathf.CeilToInt(bounds.width * PixelsAcross)),
                Mathf.Max(1, Mathf.CeilToInt(bounds.height * PixelsDown)));
        }

        public float[] Veil(Rect bounds) {
            var size = VeilSize(bounds);
            int width = size.x, height = size.y;
            // Row-major grid, indexed as y × width + x, starting fully veiled.
            var field = new float[width * height];
            for (int i = 0; i < field.Length; i++) field[i] = 1f;
            // Each lifted hex is knocked out as an ellipse around its centre.
            float radiusAcross = 0.575f, radiusDown = 0.33198923f;
            foreach (var cell in lifted) {
                var at = HexGeometry.FaceCentre(cell);
                int left = Mathf.FloorToInt((at.x - radiusAcross - bounds.xMin) * PixelsAcross);
                int right = Mathf.CeilToInt((at.x + radiusAcross - bounds.xMin) * PixelsAcross);
                int top = Mathf.FloorToInt((at.y - radiusDown - bounds.yMin) * PixelsDown);
                int bottom = Mathf.CeilToInt((at.y + radiusDown - bounds.yMin) * PixelsDown);
                for (int y = Math.Max(0, top); y <= Math.Min(height - 1, bottom); y++) {
                    float dy = (bounds.yMin + (y + 0.5f) / PixelsDown - at.y) / radiusDown;
                    for (int x = Math.Max(0, left); x <= Math.Min(width - 1, right); x++) {
                        float dx = (bounds.xMin + (x + 0.5f) / PixelsAcross - at.x) / radiusAcross;
                        // Tests each texel centre against the ellipse in normalised units, so the
                        // knockout matches the hex shape.
                        if (dx * dx + dy * dy <= 1f) field[y * width + x] = 0f;
                    }
                }
            }
            // Spread the veil over the knockout's rim, then blur it twice each way so the
            // edge fades softly.
            Spread(field, width, height, Mathf.RoundToInt(1.5f), true);
            Spread(field, width, height, Mathf.RoundToInt(1f), false);
            // Each blur averages an 11-texel window; two passes per axis give a smoother,
            // tent-like falloff.
            int radiusX = Mathf.Max(1, Mathf.RoundToInt(5f)), radiusY = Mathf.Max(1, Mathf.RoundToInt(5f));
            for (int pass = 0; pass < 2; pass++) {
                BoxBlur(field, width, height, radiusX, true);
                BoxBlur(field, width, height, radiusY, false);
            }
            // A value of 0.91 becomes 1.0, while zero stays zero.
            for (int i = 0; i < field.Length; i++) field[i] = Mathf.Clamp01(field[i] * Steepness);
            return field;
        }

        // A running maximum over r texels either side, along each row or column.
        static void Spread(float[] values, int w, int h, int r, bool horizontal) {
            // Peaks start at 0, which is correct because every veil value is between 0 and 1.
            if (r < 1) return;
            int lines = horizontal ? h : w, length = horizontal ? w : h;
            var line = new float[length];
            for (int l = 0; l < lines; l++) {
                // The line is copied first so the maxima read unmodified values rather than ones
                // already written.
                for (int i = 0; i < length; i++) line[i] = values[horizontal ? l * w + i : i * w + l];
                for (int i = 0; i < length; i++) {
                    float peak = 0f;
                    for (int k = Math.Max(0, i - r); k <= Math.Min(length - 1, i + r); k++)
                        peak = Math.Max(peak, line[k]);
                    values[horizontal ? l * w + i : i * w + l] = peak;
                }
            }
        }

        /// <summary>
        /// A sliding-window mean along each row or column; reads past either end repeat the edge
        /// texel.
        /// </summary>
        static void BoxBlur(float[] values, int w, int h, int r, bool horizontal) {
            int lines = horizontal ? h : w, length = horizontal ? w : h;
            var line = new float[length];
            for (int l = 0; l < lines; l++) {
                for (int i = 0; i < length; i++) line[i] = values[horizontal ? l * w + i : i * w + l];
                float sum = 0f;
                // Seeds the sum for texel 0 with indices -r to r clamped, so the left edge value
                // is counted r + 1 times.
                for (int k = -r; k <= r; k++) sum += line[Mathf.Clamp(k, 0, length - 1)];
                for (int i = 0; i < length; i++) {
                    values[horizontal ? l * w + i : i * w + l] = sum / (2 * r + 1);
                    // Adds the texel entering the window and removes the one leaving it, keeping
                    // each step constant-time.
                    sum += line[Mathf.Min(i + r + 1, length - 1)] - line[Mathf.Max(i - r, 0)];
                }
            }
        }
    }
}
