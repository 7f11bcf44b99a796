/*
 * Finds a fewest-hex route between two named map nodes over road links and sailing lines, then
 * moves a marker along that route over time. Between runs a breadth-first search, stores each
 * hex's face centre and whether it has no land, and fixes Duration from the number of steps and
 * the pace. Callers feed time in through Advance or Finish and read Point, Cell, AtSea,
 * HeadingLeft and Pose. Every one of those readers goes through Step, which eases the elapsed time
 * along a smoothstep curve, so the marker speeds up at the start and slows down at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// The walk of the party's marker along the roads between two towns. The walker is plain
    /// arithmetic over the hexes it steps through.
    /// </summary>
    public sealed class RoadWalk
    {
        public const float SecondsPerHex = 0.30f;
        public const float LongestWalk = 3.5f;
        public const float SecondsPerStep = 0.25f;

        private readonly HexCell[] cells;
        private readonly Vector2[] points;
        private readonly bool[] water;
        private readonly HashSet<HexCell> along;
        private float elapsed;

        private RoadWalk(HexCell[] cells, Vector2[] points, bool[] water, float pace)
        {
            this.cells = cells;
            this.points = points;
            this.water = water;
            along = new HashSet<HexCell>(cells);
            // The duration is 0.3 s per step, capped at 3.5 s, and the pace is applied after the
            // cap. For example, 5 cells (4 steps) give 1.2 s, 20 cells give 5.7 s capped to 3.5 s,
            // and a pace of 2 doubles either result.
            Duration = Mathf.Min(LongestWalk, SecondsPerHex * (cells.Length - 1)) * pace;
        }

        /// <summary>
        /// The shortest walk between two towns along the roads and the sailing lines.
        /// <paramref name="passable"/> decides, for every town but the two at the ends, whether the party walks
        /// through it; with none given, the walk passes through no other town.
        /// </summary>
        public static RoadWalk Between(WorldMap map, string from, string to, Func<string, bool> passable, float pace = 1f)
        {
            // Returns null if the map or either name is null, if both names are the same, or if
            // either name has no cell in NodeCells.
            if (map == null || from == null || to == null || from == to
                || !map.NodeCells.TryGetValue(from, out HexCell origin) || !map.NodeCells.TryGetValue(to, out HexCell goal))
                return null;
            var sea = SeaJoins(map);
            // Maps each reached hex to the hex it was reached from. The origin maps to itself,
            // which is what stops the backtrack further down.
            var came = new Dictionary<HexCell, HexCell> { [origin] = origin };
            var queue = new Queue<HexCell>();
            queue.Enqueue(origin);
            // Every join costs one step, so the first time the goal is recorded it lies on a path
            // with the fewest hexes, and the search stops there.
            while (queue.Count > 0 && !came.ContainsKey(goal))
            {
                HexCell cell = queue.Dequeue();
                foreach (HexCell next in Joins(map, sea, cell))
                {
                    if (came.ContainsKey(next)) continue;
                    string node = map.NodeAt(next);
                    // A hex holding some other node is entered only if passable accepts that node,
                    // and with no passable it is never entered. The goal is always allowed, and
                    // hexes with no node always pass.
                    if (!next.Equals(goal) && node != null && (passable == null || !passable(node))) continue;
                    came[next] = cell;
                    queue.Enqueue(next);
                }
            }
            // Returns null when the search runs out of hexes without ever reaching the goal.
            if (!came.ContainsKey(goal)) return null;

            var steps = new List<HexCell> { goal };
            // Follows the predecessors back from the goal to the origin. The reverse that follows
            // puts the cells in origin-to-goal order.
            for (HexCell cell = goal; !cell.Equals(origin); cell = came[cell]) steps.Add(came[cell]);
            steps.Reverse();
            var points = new Vector2[steps.Count];
            var water = new bool[steps.Count];
            for (int i = 0; i < steps.Count; i++)
            {
                points[i] = HexGeometry.FaceCentre(steps[i]);
                // A step counts as water when LandAt finds no land on that hex.
                water[i] = map.LandAt(steps[i]) == null;
            }
            return new RoadWalk(steps.ToArray(), points, water, pace);
        }

        public IReadOnlyList<HexCell> Cells => cells;
        public float Duration { get; }
        public bool Done => elapsed >= Duration;
        public bool Crosses(HexCell cell) => along.Contains(cell);

        /// <summary>
        /// Negative time is ignored, and elapsed never passes Duration, so Done stays true and Step
        /// stays on the last segment.
        /// </summary>
        public void Advance(float seconds) => elapsed = Mathf.Min(Duration, elapsed + Mathf.Max(0f, seconds));
        public void Finish() => elapsed = Duration;

        /// Where the marker is.
        public Vector2 Point
        {
            get
            {
                int step = Step(out float part);
                // Interpolates between the two ends of the current step by its eased fraction.
                return Vector2.Lerp(points[step], points[step + 1], part);
            }
        }

        /// The hex it is nearest to.
        public HexCell Cell
        {
            get
            {
                int step = Step(out float part);
                // Rounds to whichever end of the current step the marker is closer to.
                return cells[part < 0.5f ? step : step + 1];
            }
        }

        public bool AtSea
        {
            get
            {
                int step = Step(out float part);
                return water[part < 0.5f ? step : step + 1];
            }
        }

        /// Which way the walker is going, judged by where it last moved sideways.
        public bool HeadingLeft
        {
            get
            {
                // Searches backwards from the current step for the latest step that moved more
                // than 0.01 sideways. If every step so far was purely vertical, it returns false.
                for (int s = Step(out _); s >= 0; s--)
                {
                    float dx = points[s + 1].x - points[s].x;
                    if (Mathf.Abs(dx) > 0.01f) return dx < 0f;
                }
                return false;
            }
        }

        public AvatarPose Pose
        {
            get
            {
                // The marker rests once the walk is over and on any hex without land.
                if (Done || AtSea) return AvatarPose.Rest;
                // The footfall count is the duration in quarter seconds, rounded, with at least
                // one. A 1.2 s walk gives 5 paces, so the walking phase runs from 0 to 5 over the
                // walk.
                int paces = Mathf.Max(1, Mathf.RoundToInt(Duration / SecondsPerStep));
                return AvatarPose.Walking(elapsed / Duration * paces);
            }
        }

        /// <summary>
        /// Returns the index of the segment the marker is on and its eased fraction within it. A
        /// zero duration counts as finished. With 4 steps and half the time gone, smoothstep gives
        /// 0.5, which scales to 2.0: segment 2, fraction 0. At the end, eased equals the step
        /// count, the index is held at steps − 1 and the fraction is 1, so reading step + 1 needs
        /// two or more cells.
        /// </summary>
        private int Step(out float part)
        {
            int steps = cells.Length - 1;
            float ramp = Duration <= 0f ? 1f : Mathf.Clamp01(elapsed / Duration);
            float eased = ramp * ramp * (3f - 2f * ramp) * steps;
            int step = Mathf.Min(steps - 1, Mathf.FloorToInt(eased));
            part = Mathf.Clamp01(eased - step);
            return step;
        }

        /// <summary>
        /// Road neighbours are yielded before sailing neighbours, and that order decides which of
        /// several equally short routes the search keeps.
        /// </summary>
        private static IEnumerable<HexCell> Joins(WorldMap map, Dictionary<HexCell, List<HexCell>> sea, HexCell cell)
        {
            if (map.Roads.TryGetValue(cell, out var road)) foreach (HexCell next in road) yield return next;
            if (sea.TryGetValue(cell, out var sailing)) foreach (HexCell next in sailing) yield return next;
        }

        /// A sailing line is drawn hex to hex as well, so every route joins at both ends.
        private static Dictionary<HexCell, List<HexCell>> SeaJoins(WorldMap map)
        {
            var joins = new Dictionary<HexCell, List<HexCell>>();
            foreach (WorldMapRoute route in map.SeaRoutes)
                for (int i = 1; i < route.Path.Count; i++)
                {
                    // Each consecutive pair on a sailing line is joined in both directions, so a
                    // line can be sailed either way. A repeated pair only adds a neighbour the
                    // search has already seen.
                    Join(joins, route.Path[i - 1], route.Path[i]);
                    Join(joins, route.Path[i], route.Path[i - 1]);
                }
            return joins;
        }

        private static void Join(Dictionary<HexCell, List<HexCell>> joins, HexCell a, HexCell b)
        {
            // Creates the neighbour list the first time a hex is joined.
            if (!joins.TryGetValue(a, out var list)) joins[a] = list = new List<HexCell>();
            list.Add(b);
        }
    }
}
