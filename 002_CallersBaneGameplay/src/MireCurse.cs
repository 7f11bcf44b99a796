/*
 * Enchants any unit with a turn-begin rule that deals 1 poison damage to each creature on the
 * tiles adjacent to the enchanted unit's tile.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class MireCurse : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new MireCurseDamage(unit, Card()));
            return new List<Effect>();
        }
        
        internal class MireCurseDamage : TurnBeginPhaseRule {
            
            /// <summary>
            /// The card that the poison damage is credited to, fixed when the curse is applied.
            /// </summary>
            private Card sourceCard;
            
            public MireCurseDamage(Unit unit, Card sourceCard) : base(unit) {
                this.sourceCard = sourceCard;
            }

            /// <summary>
            /// Returns an empty list when no adjacent tile holds a creature.
            /// </summary>
            public override List<Effect> Eval() {
                var result = new List<Effect>();
                foreach (var unit in Tile().Adjacent().UnitFilter().Creatures()) {
                    result.AddRange(unit.Damage(
                        AttackType.UNDEFINED, DamageType.POISON, 1, sourceCard));
                }
                return result;
            }
        }
    }
}
