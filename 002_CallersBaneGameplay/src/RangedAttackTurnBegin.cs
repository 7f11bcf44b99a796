/*
 * Gives the unit a ranged attack at each turn begin and fires it once as soon as the enchantment
 * is applied.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class RangedAttackTurnBegin : EnchantmentRule {
        
        protected override List<Effect> Enchant(Unit unit) {
            var rule = new RangedAttackTurnBeginRule(unit);
            Add(rule);
            return rule.Eval();
        }
        
        internal class RangedAttackTurnBeginRule : TurnBeginPhaseRule {
            
            private const int attackPower = 1;
            
            internal RangedAttackTurnBeginRule(Unit unit) : base(unit) {}
            
            public override List<Effect> Eval() {
                // Looks for the first unit a ranged attack can reach in the opponent's matching
                // row. If one is found, it takes 1 physical damage.
                var tile = AttackTargets.FirstInLane(
                    Opponent().Board.TilesForRow(Tile()), AttackType.RANGED, false);
                if (tile != null)
                    return tile.Unit.Damage(
                        Unit(), AttackType.RANGED, DamageType.PHYSICAL, 1, Card());
                // With no unit in the lane, the opposing idol takes the attackPower damage
                // instead.
                return IdolUtil.GetOpposingIdolFor(Unit()).Damage(
                    Unit().Tile(), AttackType.RANGED, DamageType.PHYSICAL, attackPower, Card());
            }
        }
    }
}
