/*
 * Stops enemy units that face the enchanted unit from moving and gives them −3 attack. IsFacing
 * decides which units are facing. It requires the two tiles to differ in color and share a row,
 * and each unit must have no unit between column 0 on its own board and itself.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

    public class OumLhasaHighGuard : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new FacingNotMovable(unit));
            Add(new FacingIncAp(unit, -3));

            return new List<Effect>();
        }
        
        private class FacingIncAp : IncAp {
            public FacingIncAp(Unit unit, int amount) : base(unit, amount) {}

            public override bool AppliesTo(Unit p) {
                return IsFacing(Unit(), p);
            }

            /// <summary>
            /// Returning false lets this attack change reach units other than the one holding it.
            /// </summary>
            public override bool IsSelfModifier() {
                return false;
            }
        }
        
        private class FacingNotMovable : ModifierRule, ILateEvaluation {
            public FacingNotMovable(Unit unit) : base(unit) {}

            public override HashSet<ModifierType> Types() {
                return ModifierTypes.OnlyAbilityUsage;
            }
            
            public override bool AppliesTo(Unit other) {
                return IsFacing(Unit(), other);
            }

            public override int Modify(Unit unit, ModifierType type, 
                                       ModifierAttributes attr, int val) {
                // Ability-usage modifiers carry an AbilityAttr. Only a Move ability drops to zero
                // uses; every other ability keeps its count.
                var moveRule = ((AbilityAttr) attr).Rule;
                if (moveRule is Move)
                    return 0;
                return val;
            }
        }
        
        public static bool IsFacing(Unit unit, Unit other) {
            return IsFacing(unit.Tile(), other.Tile());
        }
        
        public static bool IsFacing(Tile tile, Tile other) {
            var row = tile.Position.Row;
            if (tile.Color.Equals(other.Color) 
                    || row != other.Position.Row) {
                return false;
            }

            // Checks the columns below the tile's own column, so a unit at column 2 fails if
            // column 0 or 1 on its side holds any unit. A unit at column 0 always passes.
            for (var col = 0; col < tile.Position.Column; col++)
                if (tile.Board.TileFor(row, col).Unit != null)
                    return false;
            
            for (var col = 0; col < other.Position.Column; col++)
                if (other.Board.TileFor(row, col).Unit != null)
                    return false;
            
            return true;
        }
    }
}
