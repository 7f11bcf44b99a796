#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Client.Expansion.BattlePace;
using UnityEngine;
// World map read from world.json: a grid of cells where each letter names its land, lower case
// marks a mountain and '~' the sea; places, slots, roads, sea routes and rivers come from the
// same file.
namespace CallersBane.Client.Expansion.Campaign
{
    public sealed class WorldMap
    {
        /// <summary>
        /// Half-open share out of 100: a cell whose hash falls in 0..44 gets a dot, so 45 means
        /// about 45 in 100 candidate cells.
        /// </summary>
        private const int FillerShare = 45;//per cent of open land cells carrying a filler dot
        Dictionary<char, string> lands = new Dictionary<char, string>();
        readonly List<string> landIds = new List<string>();
        Dictionary<string, Vector2> landCentres;
        readonly Dictionary<string, string> landNames = new Dictionary<string, string>(StringComparer.Ordinal);
        string[] grid = new string[0];
        readonly Dictionary<string, HexCell> nodeCells = new Dictionary<string, HexCell>(StringComparer.Ordinal);
        readonly Dictionary<HexCell, string> nodeAt = new Dictionary<HexCell, string>();
        readonly Dictionary<HexCell, HashSet<HexCell>> roads = new Dictionary<HexCell, HashSet<HexCell>>();
        readonly Dictionary<HexCell, HashSet<HexCell>> rivers = new Dictionary<HexCell, HashSet<HexCell>>();
        readonly List<WorldMapPlace> places = new List<WorldMapPlace>();
        readonly List<WorldMapRoute> routes = new List<WorldMapRoute>();
        readonly List<WorldMapRoute> legs = new List<WorldMapRoute>();
        readonly HashSet<HexCell> keepClear = new HashSet<HexCell>();
        readonly Dictionary<HexCell, bool> coasts = new Dictionary<HexCell, bool>();

        WorldMap() { }

        //world.json's text as the map: the grid and where each land, place, road and sea route lie.
        public static WorldMap Parse(string json)
        {
            var map = new WorldMap();
            var root = MiniJson.Parse(json) as Dictionary<string, object>
                ?? throw new FormatException("world.json is an object");
            map.Columns = Int(root, "cols");
            map.Rows = Int(root, "rows");
            map.grid = List(root, "grid").OfType<string>().ToArray();
            foreach (var o in List(root, "lands").OfType<Dictionary<string, object>>())
            {
                var key = Str(o, "key");
                var id = Str(o, "id");
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(id))
                    continue;
                // Only the key's first character counts; a later land with the same first
                // character replaces the earlier id in this lookup, while both stay in landIds.
                map.lands[key[0]] = id;
                map.landIds.Add(id);
                map.landNames[id] = Str(o, "name") ?? id;
            }
            foreach (var o in List(root, "places").OfType<Dictionary<string, object>>())
            {
                var place = new WorldMapPlace(Str(o, "id"), Str(o, "name"), Str(o, "land"), Str(o, "kind"),
                    Cell(o.TryGetValue("cell", out var cell) ? cell : null),
                    o.TryGetValue("port", out var port) && port is bool b && b);
                map.places.Add(place);
                // A place with no id is dropped from the node lookups but still listed in places.
                map.Add(place.Id, place.Cell);
            }
            foreach (var o in List(root, "slots").OfType<Dictionary<string, object>>())
                map.Add(Str(o, "id"), Cell(o.TryGetValue("cell", out var sc) ? sc : null));
            foreach (var o in List(root, "roads").OfType<Dictionary<string, object>>())
            {
                // An entry that is not a [col, row] pair turns into the cell (-1, -1) and still
                // joins the path.
                var path = List(o, "path").Select(Cell).ToArray();
                //A hop over the sea is a sea route, not a road.
                if (o.TryGetValue("sea", out var viaSea) && viaSea is bool overSea && overSea)
                    map.routes.Add(new WorldMapRoute(Str(o, "from"), Str(o, "to"), path));
                else
                {
                    // A road is joined both ways, hop by hop; a path of zero or one cell adds no
                    // joins and no legs.
                    for (var i = 1; i < path.Length; i++)
                        Join(map.roads, path[i - 1], path[i]);
                    // Legs are cut from the nodes already added above, so places and slots must be
                    // read before roads.
                    map.AddLegs(path);
                }
            }
            foreach (var o in List(root, "rivers").OfType<Dictionary<string, object>>())
            {
                var path = List(o, "path").Select(Cell).ToArray();
                for (var i = 1; i < path.Length; i++)
                    Join(map.rivers, path[i - 1], path[i]);
            }
            //Cells kept free of filler: roads, rivers, nodes and the cells just below each place.
            foreach (HexCell c in map.roads.Keys.Concat(map.rivers.Keys).Concat(map.nodeCells.Values))
                map.keepClear.Add(c);
            // The three cells in each of the two rows below a place stay clear, for example a
            // place at (5, 3) clears columns 4 to 6 in rows 4 and 5.
            foreach (HexCell c in map.places.Select(p => p.Cell))
                for (var row = 1; row <= 2; row++)
                    for (var col = -1; col <= 1; col++)
                        map.keepClear.Add(new HexCell(c.Col + col, c.Row + row));
            return map;
        }

        public IReadOnlyList<WorldMapPlace> Places => places;
        public IReadOnlyList<string> Lands => landIds;

        //the centre of a land's cell faces, computed once for all lands
        public Vector2 LandCentre(string land)
        {
            // Filled on first call and never rebuilt, which relies on the grid and lands staying
            // fixed after Parse.
            if (landCentres == null)
            {
                landCentres = new Dictionary<string, Vector2>(StringComparer.Ordinal);
                foreach (var g in Cells().Where(c => LandAt(c) != null).GroupBy(LandAt))
                    landCentres[g.Key] = g.Aggregate(Vector2.zero, (sum, c) => sum + HexGeometry.FaceCentre(c)) / g.Count();
            }
            return land != null && landCentres.TryGetValue(land, out var at) ? at : Vector2.zero;
        }

        //the rect around a land's cell faces; empty when the land has no cells
        public Rect LandBounds(string land)
        {
            var centres = Cells().Where(c => LandAt(c) == land).Select(HexGeometry.FaceCentre).ToArray();
            // A null land finds no cells because LandAt never yields null for a counted cell, and
            // the check guards Min and Max from an empty array.
            if (land == null || centres.Length == 0)
                return Rect.zero;
            // Each face centre is widened by half a cell across and by a fixed margin up and down,
            // giving the face's own extent.
            return Rect.MinMaxRect(centres.Min(c => c.x) - 0.5f, centres.Min(c => c.y) - 0.25537634f,
                centres.Max(c => c.x) + 0.5f, centres.Max(c => c.y) + 0.25537634f);
        }

        //the land's display name, or its id when it has none
        public string LandName(string land) =>
            land != null && landNames.TryGetValue(land, out var name) ? name : land;

        public IReadOnlyList<WorldMapRoute> SeaRoutes => routes;
        public IReadOnlyList<WorldMapRoute> Legs => legs;

        //The sea routes with both ends known and at least one end visited or seen.
        public IEnumerable<WorldMapRoute> ShownSeaRoutes(IReadOnlyDictionary<string, CampaignNode> known) =>
            routes.Where(r => known.TryGetValue(r.From, out var a) && known.TryGetValue(r.To, out var b)
                && (a.visited || a.seen || b.visited || b.seen));

        //The land roads that may be drawn: every leg whose ends are each either no place or a
        //known one.
        public Dictionary<HexCell, HashSet<HexCell>> ShownRoads(IReadOnlyDictionary<string, CampaignNode> known)
        {
            var shown = new Dictionary<HexCell, HashSet<HexCell>>();
            foreach (var leg in legs)
            {
                // A leg end that names no place, such as a slot, counts as known; a place must be
                // in the known set.
                var fromKnown = Place(leg.From) == null || known.ContainsKey(leg.From);
                var toKnown = Place(leg.To) == null || known.ContainsKey(leg.To);
                if (!fromKnown || !toKnown)
                    continue;
                // Joining into a fresh dictionary lets two shown legs that share a cell merge
                // there like the full road map.
                for (var i = 1; i < leg.Path.Count; i++)
                    Join(shown, leg.Path[i - 1], leg.Path[i]);
            }
            return shown;
        }

        public IReadOnlyDictionary<string, HexCell> NodeCells => nodeCells;
        public IReadOnlyDictionary<HexCell, HashSet<HexCell>> Roads => roads;
        public IReadOnlyDictionary<HexCell, HashSet<HexCell>> Rivers => rivers;

        public WorldMapPlace Place(string id) => places.FirstOrDefault(p => p.Id == id);

        public string NodeAt(HexCell cell) => nodeAt.TryGetValue(cell, out var id) ? id : null;

        //the column and row range whose faces can overlap a viewport rect, widened by one
        //so an edge face is never cut off
        public IEnumerable<HexCell> CellsIn(Rect mapView)
        {
            // The top edge is pulled back by a fixed height before dividing by the row pitch, so
            // rows starting above the view whose faces reach into it are still yielded.
            var firstRow = Mathf.Max(0, Mathf.FloorToInt((mapView.yMin - 1.5645162f) / 0.38172042f));
            var lastRow = Mathf.Min(Rows - 1, Mathf.CeilToInt(mapView.yMax / 0.38172042f));
            // The same reach to the left, widened by one more column; the right edge gains one
            // column too.
            var firstCol = Mathf.Max(0, Mathf.FloorToInt(mapView.xMin - 1.2204301f) - 1);
            var lastCol = Mathf.Min(Columns - 1, Mathf.CeilToInt(mapView.xMax) + 1);
            for (var row = firstRow; row <= lastRow; row++)
                for (var col = firstCol; col <= lastCol; col++)
                    yield return new HexCell(col, row);
        }

        //Hit-testing: the first of the candidate nodes whose face holds the point.
        public string NodeAtPoint(Vector2 point, IEnumerable<string> candidates)
        {
            // Candidates are tried in the caller's order, so where faces overlap the earlier
            // candidate wins.
            foreach (var id in candidates)
                if (id != null && nodeCells.TryGetValue(id, out var cell) && HexGeometry.OnFace(cell, point))
                    return id;
            return null;
        }

        #region Grid queries
        /// <summary>
        /// Any cell outside the grid, including short rows and the (-1, -1) marker, reads as sea.
        /// </summary>
        char Letter(HexCell cell) => cell.Row < 0 || cell.Row >= grid.Length
            || cell.Col < 0 || cell.Col >= grid[cell.Row].Length ? '~' : grid[cell.Row][cell.Col];
        //a land by its letter: '~' is the sea, lower case is its mountain, a letter with no
        //land registered belongs to none
        public string LandAt(HexCell cell)
        {
            var letter = Letter(cell);
            // Upper and lower case share a land, so a mountain cell still belongs to its land.
            return letter == '~' ? null : lands.TryGetValue(char.ToUpperInvariant(letter), out var land) ? land : null;
        }
        public bool IsMountain(HexCell cell) => char.IsLower(Letter(cell));
        //a sea cell next to land, remembered once asked
        public bool IsCoast(HexCell cell)
        {
            // Results are stored for every asked cell, sea or not, and never cleared.
            if (!coasts.TryGetValue(cell, out var coast))
            {
                coast = LandAt(cell) == null && HexGeometry.Neighbours(cell).Any(n => LandAt(n) != null);
                coasts[cell] = coast;
            }
            return coast;
        }
        public int Columns { get; private set; }
        public int Rows { get; private set; }
        #endregion

        #region Construction and iteration
        void Add(string id, HexCell cell)
        {
            if (id == null)
                return;
            nodeCells[id] = cell;
            // A second id on the same cell takes that cell over in nodeAt while the first id keeps
            // its entry in nodeCells.
            nodeAt[cell] = id;
        }
        //One leg per stretch of a road's path between two different nodes on it.
        void AddLegs(HexCell[] path)
        {
            // Index of the last node cell seen on the path; -1 until the first node.
            var from = -1;
            for (var i = 0; i < path.Length; i++)
            {
                var id = NodeAt(path[i]);
                if (id == null)
                    continue;
                // A repeat of the same node restarts the stretch without making a leg, so no leg
                // joins a node to itself.
                if (from >= 0 && NodeAt(path[from]) != id)
                    legs.Add(new WorldMapRoute(NodeAt(path[from]), id, path.Skip(from).Take(i - from + 1).ToArray()));
                from = i;
            }
        }
        static void Join(Dictionary<HexCell, HashSet<HexCell>> joins, HexCell a, HexCell b)
        {
            if (!joins.TryGetValue(a, out var onA))
            {
                onA = new HashSet<HexCell>();
                joins[a] = onA;
            }
            if (!joins.TryGetValue(b, out var onB))
            {
                onB = new HashSet<HexCell>();
                joins[b] = onB;
            }
            onA.Add(b);
            onB.Add(a);
        }
        //a [col, row] pair, or (-1, -1) when it is not one
        static HexCell Cell(object json) => json is List<object> l && l.Count == 2 && l[0] is double c && l[1] is double r
            ? new HexCell((int)c, (int)r) : new HexCell(-1, -1);
        static List<object> List(Dictionary<string, object> o, string key) =>
            o.TryGetValue(key, out var v) && v is List<object> l ? l : new List<object>();
        static string Str(Dictionary<string, object> o, string key) =>
            o.TryGetValue(key, out var v) ? v as string : null;
        /// <summary>
        /// A missing or non-number value gives 0, leaving Cells and CellsIn empty.
        /// </summary>
        static int Int(Dictionary<string, object> o, string key) => o.TryGetValue(key, out var v) && v is double d ? (int)d : 0;
        #endregion

        //the cells the map has at all: '~' everywhere else
        public IEnumerable<HexCell> Cells()
        {
            for (var row = 0; row < Rows; row++)
                for (var col = 0; col < Columns; col++)
                    yield return new HexCell(col, row);
        }

        //a land cell that is no mountain, not kept clear and carries no filler
        public bool IsOpen(HexCell cell) =>
            LandAt(cell) != null && !IsMountain(cell) && !keepClear.Contains(cell) && Filler(cell) < 0;

        //A cell's filler dot: -1 for none, otherwise a variant picked from the cell's hash.
        public int Filler(HexCell cell)
        {
            if (LandAt(cell) == null || IsMountain(cell) || keepClear.Contains(cell))
                return -1;
            // Integer multiplication may wrap around, and the hash can be negative.
            var hash = cell.Col * 73856093 ^ cell.Row * 19349663;
            // The double remainder keeps a negative hash in 0..99, for example -7 gives 93.
            if ((hash % 100 + 100) % 100 >= FillerShare)
                return -1;
            // The variant is at most 32767; & binds more loosely than /, so the quotient is
            // masked.
            return hash / 100 & 32767;
        }

        public Rect Bounds
        {
            get
            {
                var first = HexGeometry.Image(new HexCell(0, 0));
                var last = HexGeometry.Image(new HexCell(Columns - 1, Rows - 1));
                // The extra half cell on the right takes in the offset of odd rows.
                return Rect.MinMaxRect(first.xMin, first.yMin, last.xMax + 0.5f, last.yMax);
            }
        }
    }

    public sealed class WorldMapPlace
    {
        public WorldMapPlace(string id, string name, string land, string kind, HexCell cell, bool port)
        {
            Id = id;
            Name = name;
            Land = land;
            Kind = kind;
            Cell = cell;
            Port = port;
        }

        public string Id { get; }
        public string Name { get; }
        public string Land { get; }
        public string Kind { get; }
        public HexCell Cell { get; }
        public bool Port { get; }
    }

    public sealed class WorldMapRoute
    {
        public WorldMapRoute(string from, string to, IReadOnlyList<HexCell> path)
        {
            From = from;
            To = to;
            Path = path;
        }

        public string From { get; }
        public string To { get; }
        public IReadOnlyList<HexCell> Path { get; }
    }
}
