/*
 * Holds one player's side of the field: fifteen tiles indexed by Position.Index, five idols, and
 * queries over tiles, rows and units. The list of units is built lazily from the tiles and cached.
 * Tile calls InvalidateUnitCache whenever a unit is placed, removed, moved or swapped, so the
 * cache must be dropped after any change to a tile's unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public sealed class Board
    {
        public const int IdolCount = 5;

        public readonly Player Player;
        public readonly PlayerColor Color;

        /// <summary>
        /// The constructor fills each slot from Position.All using Position.Index.
        /// </summary>
        private readonly Tile[] tiles = new Tile[15];
        private readonly Idol[] idols = new Idol[IdolCount];
        private List<Unit> unitCache;

        public Board(Player player, PlayerColor color)
        {
            this.Player = player;
            this.Color = color;
            foreach (var p in Position.All)
            {
                tiles[p.Index] = new Tile(this, p);
            }

            for (var i = 0; i < IdolCount; i++)
            {
                idols[i] = new Idol(color, i);
            }
        }

        public IReadOnlyList<Idol> Idols => idols;

        public TileSet Tiles()
        {
            return new TileSet(tiles);
        }

        public TileSet EmptyTiles()
        {
            return new TileSet(tiles).FilterEmpty();
        }

        public Tile TileFor(Position p)
        {
            return tiles[p.Index];
        }

        public Tile TileFor(int row, int column)
        {
            return tiles[Position.GetIndex(row, column)];
        }

        /// <summary>
        /// Scans columns 0 to 2 of the row and returns the first occupied tile, or null. FirstAlive
        /// works the same way but also skips units that are destroyed yet still on their tile.
        /// </summary>
        public Tile FirstOccupied(int row)
        {
            for (var i = 0; i < 3; i++)
            {
                var t = TileFor(row, i);
                if (t.IsOccupied) return t;
            }

            return null;
        }

        public Tile FirstAlive(int row)
        {
            for (var i = 0; i < 3; i++)
            {
                var t = TileFor(row, i);
                if (t.IsOccupied && !t.Unit.IsDestroyed()) return t;
            }

            return null;
        }

        public TileSet TilesForRow(int row)
        {
            return TilesFor(Position.RowOf(row));
        }

        public TileSet TilesForRow(Tile tile)
        {
            return TilesForRow(tile.Position.Row);
        }

        /// <summary>
        /// Built from Units(), so the tiles come in the tile array's order.
        /// </summary>
        public TileSet Occupied()
        {
            var ret = new TileSet();
            foreach (var u in Units())
            {
                ret.Add(u.Tile());
            }

            return ret;
        }

        public TileSet TilesFor(IEnumerable<Position> positions)
        {
            var tiles = new TileSet();
            foreach (var position in positions)
            {
                tiles.Add(TileFor(position));
            }

            return tiles;
        }

        /// <summary>
        /// Returns the shared cached list, not a copy. A new list is built only after
        /// InvalidateUnitCache, so a list obtained earlier can go stale once units change.
        /// </summary>
        public List<Unit> Units()
        {
            if (unitCache == null)
            {
                unitCache = new List<Unit>();
                foreach (var t in tiles)
                {
                    if (t.IsOccupied) unitCache.Add(t.Unit);
                }
            }

            return unitCache;
        }

        public UnitFilter UnitFilter()
        {
            return new UnitFilter(Units());
        }

        public Unit GetUnit(Position pos)
        {
            return tiles[pos.Index].Unit;
        }

        public void InvalidateUnitCache()
        {
            unitCache = null;
        }

        /// <summary>
        /// For example, two destroyed idols leave 5 - 2 = 3 remaining.
        /// </summary>
        public int CountRemainingIdols()
        {
            return idols.Length - CountDestroyedIdols();
        }

        public int CountDestroyedIdols()
        {
            var ret = 0;
            foreach (var idol in idols)
            {
                if (idol.IsDestroyed()) ret++;
            }

            return ret;
        }
    }
}
