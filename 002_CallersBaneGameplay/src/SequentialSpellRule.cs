/*
 * Base for spells that hit a connected group. Starting from the chosen tile, it flood-fills across
 * adjacent occupied tiles that Include accepts, emits a TargetTiles effect for the group and
 * passes the group to the subclass. TargetAreaGroups lists each distinct group reachable from an
 * occupied tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public abstract class SequentialSpellRule : SpellRule
    {
        protected abstract List<Effect> Eval(TileSet targets);

        protected override List<Effect> Eval(DataMap data)
        {
            TileSet targets = Targets(data.Tile1(Game));

            var eval = new List<Effect>
                       {
                           new TargetTiles(Card(), targets, GetTargetArea(), AnimationType.DEFAULT)
                       };

            eval.AddRange(Eval(targets));

            return eval;
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.SEQUENTIAL;
        }

        public override List<TileSet> TargetAreaGroups()
        {
            var groups = new List<TileSet>();
            foreach (Tile t in Game.Occupied())
            {
                TileSet group = Targets(t);
                // Any occupied tile in a group yields the same group, so a set with the same size
                // and members as one already listed is skipped.
                if (!groups.Any(g => g.Size() == group.Size() && group.All(g.Contains)))
                {
                    groups.Add(group);
                }
            }

            // The order of the groups comes from JavaHashOrder.Order, keyed by a sum over each
            // group's tiles of their color's identity hash, row and column.
            return JavaHashOrder.Order(groups,
                g => g.Sum(t => 83 * (581 + JavaIdentityHash.HashCode(t.Color)) + t.Position.Row + 97 * t.Position.Column));
        }

        private TileSet Targets(Tile t)
        {
            return FillTargets(new TileSet(), t);
        }

        private TileSet FillTargets(TileSet targets, Tile t)
        {
            // A tile already in targets stops the recursion, so loops of adjacent units end; for
            // example, units on A, B and C in a line, starting at A, collect A, B and C.
            if (Include(t) && !targets.Contains(t))
            {
                targets.Add(t);
                foreach (Tile adj in t.Adjacent().UnitFilter().Tiles())
                {
                    FillTargets(targets, adj);
                }
            }

            return targets;
        }

        protected virtual bool Include(Tile tile)
        {
            return tile.IsOccupied;
        }
    }
}
