/*
 * One cell of a board, holding at most one unit and producing effect lists when its unit is
 * destroyed, removed, moved, teleported or swapped. Each operation that changes the unit updates
 * the tile's field and the unit's tile in step, then invalidates the board's unit cache. Moves and
 * swaps stay on one board. Neighbour queries map Position's relations through the owning board,
 * and the row, above and below sets are cached on each tile.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public sealed class Tile
    {
        public readonly Board Board;
        public readonly PlayerColor Color;
        public readonly Position Position;

        private Unit unit;
        private TileSet rowCache;
        private TileSet aboveCache;
        private TileSet belowCache;

        internal Tile(Board board, Position p)
        {
            this.Board = board;
            Color = board.Color;
            Position = p;
        }

        public Unit Unit => unit;

        public bool IsEmpty => unit == null;

        public bool IsOccupied => unit != null;

        public void SetUnit(Unit u)
        {
            if (unit != null)
                // must destroy Unit first
                throw new InvalidOperationException("Tile occupied");
            // Null is rejected only after the occupancy check.
            unit = u ?? throw new ArgumentNullException(nameof(u));
            unit.SetTile(this);
            Board.InvalidateUnitCache();
        }

        internal Unit UnsetUnit()
        {
            // Requires an occupied tile, since it calls SetTile on the current unit.
            var ret = unit;
            unit.SetTile(null);
            unit = null;
            Board.InvalidateUnitCache();
            return ret;
        }

        public Unit DestroyUnit(List<Effect> effects)
        {
            // The effect is created before the unit is unset, so it is built from this tile with
            // its unit still in place.
            effects.Add(CallersBane.Gameplay.RemoveUnit.Destroy(this, unit));

            return UnsetUnit();
        }

        public Unit RemoveUnit(List<Effect> effects)
        {
            effects.Add(CallersBane.Gameplay.RemoveUnit.Remove(this, unit));

            // Of the two removal paths, only RemoveUnit calls ProcessRemovedUnit; DestroyUnit does
            // not.
            unit.Game.Rules.ProcessRemovedUnit(unit);

            return UnsetUnit();
        }

        public Effect MoveUnit(Tile moveTo)
        {
            MoveUnitTo(moveTo);
            return new MoveUnit(this, moveTo);
        }

        public List<Effect> MoveUnitOnto(Tile moveTo)
        {
            var effects = new List<Effect>();

            var movingUnit = unit;
            // Trample runs before the move and Entered runs after it, so the list holds the
            // trample effects, then the move, then the enter effects.
            var trample = Underfoot.Trample(moveTo, movingUnit.Card, effects);
            effects.Add(MoveUnit(moveTo));

            effects.AddRange(Underfoot.Entered(trample, movingUnit));

            return effects;
        }

        public List<Effect> Teleport(Tile moveTo)
        {
            MoveUnitTo(moveTo);
            return new List<Effect>()
            {
                new TeleportUnits(this, moveTo)
            };
        }

        public List<Effect> Swap(Tile swapWith)
        {
            if (swapWith.Board != Board)
                throw new InvalidOperationException("Trying to swap units across the boards.");

            var unit1 = unit;
            var unit2 = swapWith.unit;

            // Both tiles must be occupied. The fields are exchanged directly, which bypasses
            // SetUnit's occupied check.
            unit1.SetTile(swapWith);
            unit2.SetTile(this);
            unit = unit2;
            swapWith.unit = unit1;

            Board.InvalidateUnitCache();

            return new List<Effect>()
            {
                TeleportUnits.Create().Add(this, swapWith).Add(swapWith, this)
            };
        }

        public List<Effect> TeleportOrSwap(Tile swapWith)
        {
            // For example, if only the other tile is occupied, its unit teleports here; if both
            // are empty, no effects are returned.
            var withUnit = IsOccupied;
            var otherWithUnit = swapWith.IsOccupied;
            if (withUnit && otherWithUnit)
                return Swap(swapWith);
            if (withUnit)
                return Teleport(swapWith);
            if (otherWithUnit)
                return swapWith.Teleport(this);

            return new List<Effect>();
        }

        public List<Effect> KillUnit(Card sourceCard)
        {
            return unit.Kill(sourceCard);
        }

        public TileSet Adjacent()
        {
            return Board.TilesFor(Position.Adjacent);
        }

        public TileSet Front()
        {
            return Board.TilesFor(Position.Front);
        }

        public TileSet Back()
        {
            return Board.TilesFor(Position.Back);
        }

        public TileSet AllBehind()
        {
            return Board.TilesFor(Position.AllBehind);
        }

        public TileSet AllInFront()
        {
            return Board.TilesFor(Position.AllInFront);
        }

        public TileSet Row()
        {
            // The cached set is built once on first use and then returned to every caller.
            return rowCache ?? (rowCache = Board.TilesForRow(Position.Row));
        }

        public TileSet Above()
        {
            return aboveCache ?? (aboveCache = Board.TilesFor(Position.Above));
        }

        public TileSet Below()
        {
            return belowCache ?? (belowCache = Board.TilesFor(Position.Below));
        }

        public bool IsAdjacentTo(Tile other)
        {
            // The colors must match, so a tile on the opposing board is never adjacent, even at
            // the same position.
            return other.Color == Color && Position.IsAdjacentTo(other.Position);
        }

        private void MoveUnitTo(Tile moveTo)
        {
            if (moveTo.Board != Board)
                throw new InvalidOperationException("Trying to move a unit to the other board.");

            if (moveTo.unit != null)
                throw new InvalidOperationException("Trying to move a unit to an occupied tile.");

            // The target is filled before this tile is cleared; the board cache is then dropped
            // once the move is done.
            moveTo.unit = unit;
            unit.SetTile(moveTo);
            unit = null;

            Board.InvalidateUnitCache();
        }

        /// <summary>
        /// For example, a black tile at row 1, column 2 gives "B,1,2".
        /// </summary>
        public string Key => (Color == PlayerColor.BLACK ? "B" : "W") + "," + Position.Row + "," + Position.Column;

        public override string ToString()
        {
            return Key;
        }
    }
}
