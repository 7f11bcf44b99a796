using System;
using System.Collections.Generic;
using UnityEngine;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// Draws the pictures of the world map.  There is one set for each land: the ground in the
    /// middle, the pieces that fill the rest of the ring, the mountains on the outer rim, and a
    /// picture for each kind of stop.
    /// Scenery is chosen by a number that the world keeps, so that the map looks the same every
    /// time a patron goes back to it.
    /// </summary>
    public sealed class TileSet
    {
        const string Tiles = "Campaign/tiles/1/";
        const string Roads = "Campaign/Roads/";
        const string Drawn = "Campaign/Tiles/";
        static readonly string[] Edges = { "w", "e", "nw", "ne", "sw", "se" };
        static readonly string[] StopKinds =
            { "BATTLE", "ELITE", "CAMP", "MERCHANT", "TAVERN", "EVENT" };

        static readonly Dictionary<string, TileSet> Lands = new Dictionary<string, TileSet>()
        {
            {
                "khaile", new TileSet("khaile",
                    ground: new[] { "FlatNorthern" },
                    fillers: new[] { "L3", "L4", "L5", "L6", "L7", "L8", "L9", "L10", "Campaign/Tiles/khaile/filler-1", "Campaign/Tiles/khaile/filler-2" },
                    mountains: new[] { "L1", "L3" }, stops: "khaile", road: "khaile")
            },
            {
                "aescalon", new TileSet("aescalon",
                    ground: new[] { "FlatGrass" },
                    fillers: new[] { "L11", "L12", "L13", "L14", "L15", "L16", "Campaign/Tiles/aescalon/filler-1", "Campaign/Tiles/aescalon/filler-2", "Campaign/Tiles/aescalon/filler-3" },
                    mountains: new[] { "L2" }, stops: "aescalon", road: "aescalon")
            },
            {
                "expanse", new TileSet("expanse",
                    ground: new[] { "FlatDryGrass" },
                    fillers: new[] { "L17", "L18", "L19", "L11", "Campaign/Tiles/expanse/filler-1", "Campaign/Tiles/expanse/filler-2", "Campaign/Tiles/expanse/filler-3" },
                    mountains: new[] { "L2" }, stops: "expanse", road: "aescalon")
            },
            {
                "ilmire", new TileSet("ilmire",
                    ground: new[] { "Campaign/Tiles/ilmire/ground", "Campaign/Tiles/ilmire/ground-2" },
                    fillers: new[] { "Campaign/Tiles/ilmire/filler-1", "Campaign/Tiles/ilmire/filler-2", "Campaign/Tiles/ilmire/filler-3" },
                    mountains: new[] { "L2" }, stops: "ilmire", road: "ilmire",
                    tint: new Color(0.94f, 0.95f, 0.96f))
            },
            {
                "dyrra", new TileSet("dyrra",
                    ground: new[] { "FlatDesert" },
                    fillers: new[] { "L19", "L20", "L21", "L20", "Campaign/Tiles/dyrra/filler-1", "Campaign/Tiles/dyrra/filler-2", "Campaign/Tiles/dyrra/filler-3" },
                    mountains: new[] { "L21", "L2" }, stops: "dyrra", road: "dyrra")
            },
            {
                "reasons-end", new TileSet("reasons-end",
                    ground: new[] { "FlatGrass" },
                    fillers: new[] { "L11", "L12", "L13", "L14" },
                    mountains: new[] { "L2" }, stops: "aescalon", road: "khaile", pool: "isles")
            },
            {
                "outer-isle", new TileSet("outer-isle",
                    ground: new[] { "FlatDryGrass" },
                    fillers: new[] { "L17", "L18" },
                    mountains: new[] { "L2" }, stops: "expanse", road: "khaile", pool: "isles")
            },
            {
                "stormbreak", new TileSet("stormbreak",
                    ground: new[] { "FlatDryGrass" },
                    fillers: new[] { "L17", "L18", "L2" },
                    mountains: new[] { "L2" }, stops: "expanse", road: "khaile", pool: "isles")
            },
            {
                "ashen", new TileSet("ashen",
                    ground: new[] { "Campaign/Tiles/ashen/ground" },
                    fillers: new[] { "L2" },
                    mountains: new[] { "L2" }, stops: "dyrra", road: "dyrra", pool: "isles")
            },
            {
                "frost-fangs", new TileSet("frost-fangs",
                    ground: new[] { "Campaign/Tiles/frost-fangs/ground" },
                    fillers: new[] { "L1" },
                    mountains: new[] { "L1" }, stops: "khaile", road: "khaile", pool: "isles")
            }
        };

        // Each kind of place has a marker of its own kind that is most like it.
        static readonly Dictionary<string, string> PlaceKinds = new Dictionary<string, string>()
        {
            { "home", "City1" }, { "city", "Castle1" }, { "town", "City2" },
            { "stronghold", "Lair2" }, { "site", "Shrine1" }, { "secret", "Ruin1" }
        };

        readonly string land;
        readonly string[] ground;
        readonly string[] fillers;
        readonly string[] mountains;
        readonly string stops;
        readonly string pool;
        readonly string[] roadPieces;
        readonly string[] glowPieces;
        static readonly string[] RiverPieces = Pieces(
            Roads + "river/", "");
        static readonly Color Done = new Color(0.55f, 0.53f, 0.5f);
        static readonly Color Open = new Color(0.82f, 0.8f, 0.76f);

        // The three things the tiles are for besides the ground and the stops: the word in the
        // middle of the little road, the banner of the campaign, and the ship the patron rides.
        public const string NextRing = Roads + "next-ring";
        public const string Banner = "Campaign/Sprites/banner";
        public const string Ship = "Campaign/Sprites/ship";

        TileSet(string land, string[] ground, string[] fillers, string[] mountains,
                string stops, string road, Color? tint = null, string pool = null)
        {
            // Lands without a tint draw with white, which leaves their pictures unchanged.
            Tint = tint ?? Color.white;
            // "Campaign/Tiles/..." is a drawing of its own; anything else is a picture in the tile sheet.
            this.land = land;
            this.ground = Array.ConvertAll(ground, Picture);
            this.fillers = Array.ConvertAll(fillers, Picture);
            this.mountains = Array.ConvertAll(mountains, Picture);
            this.stops = stops;
            this.pool = pool;
            roadPieces = Pieces(Roads + road + "/", "");
            glowPieces = Pieces(Roads + road + "/", "-glow");
        }

        // The little road from the place it leaves, out to the middle of its ring and along the
        // way that the patron chose: the middle first, then the way itself.
        static string[] Pieces(string folder, string suffix)
        {
            string[] pieces = new string[Edges.Length + 1];
            for (int edge = -1; edge < Edges.Length; edge++)
            {
                // Slot 0 holds the hub and slot k+1 holds the arm toward Edges[k], so callers pass
                // an edge from -1 up to 5 and add one; for "Campaign/Roads/dyrra/" with "-glow",
                // slot 2 is "Campaign/Roads/dyrra/arm-e-glow".
                pieces[edge + 1] = folder + (edge < 0 ? "hub" : "arm-" + Edges[edge]) + suffix;
            }
            return pieces;
        }

        /// <summary>
        /// The picture set of a land, or that of khaile for a land that has none.
        /// </summary>
        public static TileSet For(string land)
        {
            TileSet set;
            // Falls back to khaile for a null or unknown land, so this never returns null;
            // removing or renaming the khaile entry makes this lookup throw.
            return (land != null && Lands.TryGetValue(land, out set)) ? set : Lands["khaile"];
        }

        public static IEnumerable<string> LandIds
        {
            get { return Lands.Keys; }
        }

        /// <summary>
        /// How ordinary a place looks.  A stop that has been done is drawn dimmer than one that is
        /// still there to be taken.
        /// </summary>
        public static Color NodeTint(CampaignNode n)
        {
            // A current stop, or one neither visited nor cleared, keeps full colour; the dimming
            // below only applies to stops already reached.
            if (n == null || n.current || (!n.visited && !n.cleared))
            {
                return Color.white;
            }
            // A visited place that is not a battle and is a SITE, STRONGHOLD or SECRET counts as
            // done even when not cleared; any other visited stop gets the lighter Open tint.
            if (n.cleared || (n.place && !n.battle && (n.kind == "SITE" || n.kind == "STRONGHOLD" || n.kind == "SECRET")))
            {
                return Done;
            }
            return Open;
        }

        // Whether there is a picture at a path, so that a picture that is missing
        // falls back to the plainer one rather than to nothing at all.
        public static bool Has(string path)
        {
            // Loads the texture to test for it, so each call goes through Resources.Load; Stop may
            // call this up to four times per stop.
            return Resources.Load<Texture2D>(path) != null;
        }

        public string Land
        {
            get { return land; }
        }

        public Color Tint { get; }

        /// <summary>The scenery inside a ring, chosen by a number the patron's map keeps.</summary>
        public string Ground(int variant)
        {
            return ground[Index(variant, ground.Length)];
        }

        public string Filler(int variant)
        {
            return fillers[Index(variant, fillers.Length)];
        }

        public string Mountain(int variant)
        {
            return mountains[Index(variant, mountains.Length)];
        }

        /// <summary>
        /// The picture of a kind of stop, or null if the kind has no picture of its own.  A stop
        /// that carries its own picture's name is drawn as that picture when there is one.
        /// </summary>
        public string Stop(string kind, string stopRef = null)
        {
            // Kinds are matched in upper case against StopKinds; any other spelling returns null
            // even if a drawing for it exists.
            if (kind == null || Array.IndexOf(StopKinds, kind) < 0)
            {
                return null;
            }
            // A stop's own picture is looked for first in this land's stop folder, then in the
            // pool shared by the isles, before falling back to the plain kind picture.
            if (stopRef != null && Has(Drawn + stops + "/" + stopRef))
            {
                return Drawn + stops + "/" + stopRef;
            }
            if (stopRef != null && pool != null && Has(Drawn + pool + "/" + stopRef))
            {
                return Drawn + pool + "/" + stopRef;
            }
            string path = Drawn + stops + "/" + kind.ToLowerInvariant();
            if (Has(path))
            {
                return path;
            }
            // A kind this land has no drawing for falls back to the aescalon drawing of the same
            // kind, so the aescalon folder is the last stop for every land.
            string shared = Drawn + "aescalon" + "/" + kind.ToLowerInvariant();
            // Only EVENT has a further fallback, to the TAVERN picture; any other kind missing
            // from aescalon still returns the shared path, which may load nothing.
            if (kind == "EVENT" && !Has(shared))
            {
                // Called without a stopRef, so the per-stop and pool lookups are skipped and
                // TAVERN is a listed kind; this can't recurse back into the EVENT branch.
                return Stop("TAVERN");
            }
            return shared;
        }

        public string Road(int edge, bool glow = false)
        {
            // edge runs from -1 for the hub to 5; anything outside that range throws
            // IndexOutOfRangeException.
            return (glow ? glowPieces : roadPieces)[edge + 1];
        }

        /// <summary>The river that runs across a ring toward the edge it crosses.</summary>
        public static string River(int edge)
        {
            return RiverPieces[edge + 1];
        }

        /// <summary>
        /// The picture of a place, by its own name, or the marker of its kind when the place has
        /// no picture of its own.
        /// </summary>
        public static string Place(string id, string kind)
        {
            string picture = Drawn + "world/" + id;
            if (!Has(picture))
            {
                string mark;
                // A place with no drawing of its own uses its kind's marker, and an unknown or
                // null kind uses "Shrine1"; the kind key must be lower case to match PlaceKinds.
                return Tiles + ((kind != null && PlaceKinds.TryGetValue(kind, out mark)) ? mark : "Shrine1");
            }
            return picture;
        }

        // Which of the two waters: the one by a coast, or the open one.
        public static string Water(bool coast)
        {
            return coast ? Tiles + "Water2" : Tiles + "Water3";
        }

        /// <summary>Every picture any set or the line between the stops calls for, so it can be made ready.</summary>
        public IEnumerable<string> All()
        {
            foreach (string draw in ground)
            {
                yield return draw;
            }
            foreach (string draw in fillers)
            {
                yield return draw;
            }
            foreach (string draw in mountains)
            {
                yield return draw;
            }
            foreach (string kind in StopKinds)
            {
                // Stop without a stopRef only ever yields a kind's plain path, so pictures named
                // per stop are never listed here.
                yield return Stop(kind);
            }
            for (int edge = -1; edge < Edges.Length; edge++)
            {
                yield return Road(edge, false);
                yield return Road(edge, true);
            }
        }

        /// <summary>
        /// Every picture the map itself calls for whatever the land -- the water, every river,
        /// the word marking that there is road left, and the marker of a place -- so it can be
        /// made ready.
        /// </summary>
        public static IEnumerable<string> Shared()
        {
            yield return Water(true);
            yield return Water(false);
            for (int edge = -1; edge < Edges.Length; edge++)
            {
                yield return River(edge);
            }
            yield return NextRing;
            foreach (string kind in PlaceKinds.Values)
            {
                yield return Tiles + kind;
            }
        }

        // A picture listed without a folder is in the tile sheet; one that names its own
        // folder is a drawing of its own.
        static string Picture(string name)
        {
            // The prefix test is ordinal and case-sensitive, so a name must start exactly with
            // "Campaign/Tiles/" to be kept as given.
            return name.StartsWith(Drawn, StringComparison.Ordinal) ? name : Tiles + name;
        }

        static int Index(int variant, int count)
        {
            // The second modulo keeps a negative variant inside the range, since C# % keeps the
            // sign of the left side: Index(-1, 3) is ((-1 % 3) + 3) % 3 = 2, not -1. A count of
            // zero would throw, so every set needs at least one ground, filler and mountain.
            return ((variant % count) + count) % count;
        }
    }
}
