using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    /// <summary>
    /// One story, as the server knows it: nodes (places and the points where towns sit), the land of
    /// each, and the connections between neighbours.
    /// </summary>
    public sealed class WorldDef
    {
        /// <summary>The sea, as a tile character.</summary>
        public const char Sea = '~';

        private readonly Dictionary<char, WorldLand> landByKey;
        private readonly Dictionary<string, WorldNode> nodes = new Dictionary<string, WorldNode>(StringComparer.Ordinal);
        private readonly Dictionary<WorldCell, string> nodeAt = new Dictionary<WorldCell, string>();
        private readonly Dictionary<string, List<string>> neighbours =
            new Dictionary<string, List<string>>(StringComparer.Ordinal);

        /// <summary>
        /// Each input may be null and is then read as empty. Places are added before slots, so a
        /// slot with the same id or cell replaces the place's entry.
        /// </summary>
        public WorldDef(int cols, int rows, IEnumerable<WorldLand> lands, IEnumerable<string> grid,
            IEnumerable<WorldPlace> places, IEnumerable<WorldRoad> roads,
            IEnumerable<KeyValuePair<string, WorldCell>> slots)
        {
            Cols = cols;
            Rows = rows;
            Lands = (lands ?? Enumerable.Empty<WorldLand>()).ToArray();
            Grid = (grid ?? Enumerable.Empty<string>()).ToArray();
            Places = (places ?? Enumerable.Empty<WorldPlace>()).ToArray();
            Roads = (roads ?? Enumerable.Empty<WorldRoad>()).ToArray();
            landByKey = new Dictionary<char, WorldLand>();
            foreach (WorldLand land in Lands)
            {
                landByKey[land.Key] = land;
            }

            foreach (WorldPlace place in Places)
            {
                Add(new WorldNode(place.Id, place.Cell, place.Land, place));
            }

            foreach (KeyValuePair<string, WorldCell> slot in slots ?? Enumerable.Empty<KeyValuePair<string, WorldCell>>())
            {
                // A slot's land comes from the grid cell under it; a slot at sea or on an unlisted
                // letter gets a null land.
                Add(new WorldNode(slot.Key, slot.Value, LandAt(slot.Value)?.Id, null));
            }

            // Taken after every node is added, so a slot overwritten by a later entry with the
            // same id is not listed.
            Slots = nodes.Values.Where(n => !n.IsPlace).ToArray();

            // A road is a path of cells; it joins the nodes it passes through. Walking the path in
            // order links each node to the next node it reaches, skipping the cells that carry none.
            foreach (WorldRoad road in Roads)
            {
                string previous = null;
                foreach (WorldCell cell in road.Path)
                {
                    // Consecutive cells at the same node join nothing, and a road that passes a
                    // node twice never links the node to itself.
                    if (!nodeAt.TryGetValue(cell, out string node) || node == previous)
                    {
                        continue;
                    }

                    // The first node on the path has nothing before it; a path that touches one
                    // node or none adds no links.
                    if (previous != null)
                    {
                        Join(previous, node);
                    }

                    previous = node;
                }
            }
        }

        public int Cols { get; }
        public int Rows { get; }

        /// <summary>The regions that make up this world.</summary>
        public IReadOnlyList<WorldLand> Lands { get; }

        /// <summary>One string per row; each character is a cell's land, or the sea.</summary>
        public IReadOnlyList<string> Grid { get; }

        public IReadOnlyList<WorldPlace> Places { get; }

        public IReadOnlyList<WorldRoad> Roads { get; }

        /// <summary>The nodes that mark a cell but hold no place.</summary>
        public IReadOnlyList<WorldNode> Slots { get; }

        public IEnumerable<WorldNode> Nodes => nodes.Values;

        public WorldNode Node(string id) => id != null && nodes.TryGetValue(id, out WorldNode node) ? node : null;

        public WorldPlace Place(string id) => Node(id)?.Place;

        /// <summary>
        /// A linear scan over the lands; the first land with the id wins if ids repeat.
        /// </summary>
        public WorldLand Land(string id) => Lands.FirstOrDefault(l => l.Id == id);

        /// <summary>The nodes a node connects to.</summary>
        public IReadOnlyList<string> Neighbours(string id) =>
            id != null && neighbours.TryGetValue(id, out List<string> links) ? (IReadOnlyList<string>)links : Array.Empty<string>();

        /// <summary>Which node, if any, is marked at this cell.</summary>
        public string NodeAt(WorldCell cell) => nodeAt.TryGetValue(cell, out string node) ? node : null;

        /// <summary>The land letter at a cell; sea and anything off the map read as the sea.</summary>
        public char LetterAt(WorldCell cell) =>
            cell.Row < 0 || cell.Row >= Grid.Count || cell.Col < 0 || cell.Col >= Grid[cell.Row].Length
                ? Sea
                : Grid[cell.Row][cell.Col];

        /// <summary>The land a cell is of; null at sea.</summary>
        public WorldLand LandAt(WorldCell cell)
        {
            char letter = LetterAt(cell);
            // Lookup is by the upper-case letter, so a mountain cell such as 'a' belongs to the
            // land keyed 'A'.
            return letter == Sea ? null : landByKey.TryGetValue(char.ToUpperInvariant(letter), out WorldLand land) ? land : null;
        }

        /// <summary>The highland of a land is marked in lower case in the map string.</summary>
        public bool IsMountain(WorldCell cell) => char.IsLower(LetterAt(cell));

        private void Add(WorldNode node)
        {
            // A later node with the same id or cell overwrites the earlier one in both maps.
            nodes[node.Id] = node;
            nodeAt[node.Cell] = node.Id;
        }

        private void Join(string a, string b)
        {
            // Links are stored in both directions, so Neighbours is symmetric for every road.
            Link(a, b);
            Link(b, a);
        }

        private void Link(string from, string to)
        {
            if (!neighbours.TryGetValue(from, out List<string> links))
            {
                neighbours[from] = links = new List<string>();
            }

            // A linear check keeps each neighbour once, even when several roads join the same
            // pair.
            if (!links.Contains(to))
            {
                links.Add(to);
            }
        }
    }

    /// <summary>One region of the map.</summary>
    public sealed class WorldLand
    {
        public WorldLand(char key, string id, string name, string pool)
        {
            Key = key;
            // Only the id is required; name and pool fall back to it.
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Name = name ?? id;
            Pool = pool ?? id;
        }

        /// <summary>The letter that stands for this land in the map string.</summary>
        public char Key { get; }

        public string Id { get; }
        public string Name { get; }

        /// <summary>The pool drawn from here; defaults to the land's id.</summary>
        public string Pool { get; }
    }

    /// <summary>One point a road can start from or end at: a place, or the mark of a town.</summary>
    public sealed class WorldNode
    {
        public WorldNode(string id, WorldCell cell, string land, WorldPlace place)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Cell = cell;
            Land = land;
            Place = place;
        }

        public string Id { get; }
        public WorldCell Cell { get; }
        public string Land { get; }

        /// <summary>Null for a point without a story in it.</summary>
        public WorldPlace Place { get; }

        public bool IsPlace => Place != null;
    }

    /// <summary>A place a road can visit.</summary>
    public sealed class WorldPlace
    {
        public WorldPlace(string id, string name, string land, PlaceKind kind, WorldCell cell, string owner,
            bool port, IEnumerable<string> scrolls)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Name = name ?? id;
            Land = land;
            Kind = kind;
            Cell = cell;
            // A missing owner is stored as "none", never null.
            Owner = owner ?? "none";
            Port = port;
            Scrolls = (scrolls ?? Enumerable.Empty<string>()).ToArray();
        }

        public string Id { get; }
        public string Name { get; }
        public string Land { get; }
        public PlaceKind Kind { get; }
        public WorldCell Cell { get; }
        public string Owner { get; }

        /// <summary>Whether this place can be sailed to.</summary>
        public bool Port { get; }

        /// <summary>The scrolls this place holds, in order.</summary>
        public IReadOnlyList<string> Scrolls { get; }

        /// <summary>Whether this kind of place trades.</summary>
        public bool Trades => Kind == PlaceKind.Home || Kind == PlaceKind.Town || Kind == PlaceKind.City;
    }

    /// <summary>
    /// What a road can reach: where it has been, what a story has revealed, and what lies in sight
    /// of those. A secret place is known only once revealed or visited.
    /// </summary>
    public static class WorldReach
    {
        /// <summary>Whether a place can be chosen at all, however far it is mapped out.</summary>
        public static bool Known(Road road, CampaignContent content, string node)
        {
            WorldNode found = content?.World?.Node(node);
            if (found == null)
            {
                return false;
            }

            // A secret place is checked before sight, so being in range never makes it known.
            if (found.IsPlace && found.Place.Kind == PlaceKind.Secret)
            {
                return road.Story.Revealed.Contains(node) || road.Visited.Contains(node);
            }

            // A mark without a place is known only once it is in sight.
            return found.IsPlace || InSight(road, content, node);
        }

        /// <summary>Whether a road has walked far enough to know what is around it.</summary>
        public static bool InSight(Road road, CampaignContent content, string node)
        {
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }

            WorldDef world = content?.World;
            WorldNode found = world?.Node(node);
            if (found == null)
            {
                return false;
            }

            // A secret place that has been neither revealed nor visited is not seen at any distance.
            if (found.IsPlace && found.Place.Kind == PlaceKind.Secret
                && !road.Story.Revealed.Contains(node) && !road.Visited.Contains(node))
            {
                return false;
            }

            // A node the road has visited or had revealed is always in sight, whatever the radius.
            if (road.Visited.Contains(node) || road.Story.Revealed.Contains(node))
            {
                return true;
            }

            // A node is in sight when it is within the radius of any visited or revealed node, or
            // is a direct neighbour of one. For example, with radius 2, a node at distance 2 from
            // a visited node is seen and one at distance 3 is not, unless a road joins them.
            int radius = content.Rules.RevealRadius;
            foreach (string mine in road.Visited.Concat(road.Story.Revealed))
            {
                WorldNode seen = world.Node(mine);
                if (seen == null)
                {
                    continue;
                }

                if (seen.Cell.DistanceTo(found.Cell) <= radius || world.Neighbours(mine).Contains(node))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether a story's seat is open to this road. A story that asks nothing of the player is
        /// open from the start; one that asks for goals or wins is not, until the road has done them.
        /// </summary>
        public static bool SeatOpen(Road road, StoryDef story)
        {
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }

            if (story == null)
            {
                return true;
            }

            // Either condition alone opens the seat: reaching OpenGoals goals, or OpenWins wins.
            if (story.OpenGoals > 0 && road.Story.Goals.Count >= story.OpenGoals)
            {
                return true;
            }

            if (story.OpenWins > 0 && road.Wins >= story.OpenWins)
            {
                return true;
            }

            // With no goals and no wins asked, the seat is open from the start; with any asked and
            // none met, it stays closed.
            return story.OpenGoals == 0 && story.OpenWins == 0;
        }

        /// <summary>Whether the road's story seat is closed to it: chosen, and not yet earned.</summary>
        public static bool Locked(Road road, CampaignContent content, string node)
        {
            StoryDef story = content?.Story(road?.Patron);
            // Only the patron story's seat can be locked; a road with no story locks nothing.
            return story != null && node == story.Seat && !SeatOpen(road, story);
        }

        /// <summary>
        /// Whether the road must fight before it may pass this node: story battles, the roaming foe,
        /// and fixed or elite foes dealt there that have not yet been cleared.
        /// </summary>
        public static bool Blocks(Road road, string node)
        {
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }

            if (road.Story.Battles.ContainsKey(node) || node == road.Roamer)
            {
                return true;
            }

            // A cleared node no longer blocks, but story battles and the roamer block even after
            // clearing.
            return !road.Cleared.Contains(node)
                && road.Dealt.TryGetValue(node, out DealtStop stop)
                && (stop.Kind == StopKind.Battle || stop.Kind == StopKind.Elite);
        }

        /// <summary>
        /// What this road can head for right now: every known node, not sealed by a story, that
        /// neighbours the ground the road can pass from where it stands.
        /// </summary>
        public static HashSet<string> Reachable(Road road, CampaignContent content)
        {
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }

            var set = new HashSet<string>(StringComparer.Ordinal);
            WorldDef world = content?.World;
            if (world == null || road.At == null)
            {
                return set;
            }

            // Passable ground grows out from where the road stands through visited nodes that do not
            // block; every known, unlocked neighbour of that ground is reachable.
            var passable = new HashSet<string>(StringComparer.Ordinal) { road.At };
            // Breadth-first search from where the road stands; only passable nodes are expanded.
            var frontier = new Queue<string>(new[] { road.At });
            while (frontier.Count > 0)
            {
                foreach (string node in world.Neighbours(frontier.Dequeue()))
                {
                    // The starting node is never in the result, and a node already added is not
                    // checked again.
                    if (node == road.At || set.Contains(node) || Locked(road, content, node))
                    {
                        continue;
                    }

                    if (!Known(road, content, node))
                    {
                        continue;
                    }

                    set.Add(node);
                    // A node is expanded only when visited and not blocking. A blocking or
                    // unvisited node is reachable itself but the road cannot go past it.
                    if (road.Visited.Contains(node) && !Blocks(road, node) && passable.Add(node))
                    {
                        frontier.Enqueue(node);
                    }
                }
            }

            return set;
        }
    }

    /// <summary>A road between two nodes, and the cells of its path.</summary>
    public sealed class WorldRoad
    {
        public WorldRoad(string from, string to, bool sea, IEnumerable<WorldCell> path)
        {
            From = from ?? throw new ArgumentNullException(nameof(from));
            To = to ?? throw new ArgumentNullException(nameof(to));
            Sea = sea;
            // A null path becomes empty, and such a road joins no nodes.
            Path = (path ?? Enumerable.Empty<WorldCell>()).ToArray();
        }

        public string From { get; }
        public string To { get; }

        /// <summary>Whether this is a sea crossing.</summary>
        public bool Sea { get; }

        public IReadOnlyList<WorldCell> Path { get; }
    }
}
