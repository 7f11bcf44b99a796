using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    // Static methods for deailing with units that are characterized as underfoot.
    public static class Underfoot {
        // True if the unit is not null and is considered underfoot.
        public static bool Is(Unit unit) {
            // A null unit (an empty tile) is never underfoot.
            return unit != null && unit.IsSubType(SubType.Underfoot);
        }

        // True if the card type is considered underfoot.
        public static bool Is(CardType cardType) {
            return cardType.SubTypeSet.Contains(SubType.Underfoot);
        }

        // True if the unit can fly.
        public static bool Flies(Unit unit) {
            return unit.AbilityRules().Any(rule => rule is Flying);
        }

        // True if an entering unit can move onto a tile.  Either the tile is
        // empty or the entering unit is not underfoot and the unit on the tile is
        // underfoot.
        public static bool CanEnter(Tile tile, bool enteringIsUnderfoot) {
            // Underfoot units can never enter an occupied tile, and nothing can enter a tile held
            // by a unit that is not underfoot.
            return tile.IsEmpty || (!enteringIsUnderfoot && Is(tile.Unit));
        }

        // The subset of tiles that the entering unit can move onto.
        public static TileSet Enterable(TileSet tiles, bool enteringIsUnderfoot) {
            var enterable = new TileSet();
            foreach (var tile in tiles) {
                if (CanEnter(tile, enteringIsUnderfoot)) {
                    enterable.Add(tile);
                }
            }
            return enterable;
        }

        // Trample the underfoot unit on the tile, if any: the unit is destroyed
        // and any underfoot rules are returned.
        public static List<IUnderfootRule> Trample(Tile tile, Card entering,
                List<Effect> effects) {
            // Does nothing on an empty tile or a tile whose unit is not underfoot.
            var unit = tile.Unit;
            if (!Is(unit)) {
                return new List<IUnderfootRule>();
            }
            // The rules are captured before the kill and removal, so they remain available to
            // Entered after the unit is gone.
            var rules = unit.EventRules().OfType<IUnderfootRule>().ToList();
            // Kill is skipped for a unit already destroyed, but removal still runs so the tile is
            // cleared.
            if (!unit.IsDestroyed()) {
                effects.AddRange(unit.Kill(entering));
            }
            unit.Game.Rules.RemoveDestroyed(unit, effects);
            return rules;
        }

        // When an entering unit actually moves onto a tile, call this method with
        // the underfoot rules returned when the entering unit was put on the
        // tile.  Any trample effects are returned.
        public static List<Effect> Entered(List<IUnderfootRule> trampled,
                Unit entering) {
            var effects = new List<Effect>();
            // Flying units trigger no trample effects, even though the underfoot unit under them
            // has already been removed.
            if (trampled.Count == 0 || Flies(entering)) {
                return effects;
            }
            foreach (var rule in trampled) {
                effects.AddRange(rule.OnEnteredBy(entering));
            }
            return effects;
        }
    }
}
