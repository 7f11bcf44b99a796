/*
 * Enchants any structure so that, when it is terminated in combat, each unit in the attacker's row
 * takes 2 combat damage.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Rigged : EnchantmentRule {
        
        protected override SelectableTiles SelectableTilesRaw() {
            return AllStructuresSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new RiggedEventRule(unit, Card()));
            return new List<Effect>();
        }
        
        internal class RiggedEventRule : UnitTerminatedInCombatRule {
            /// <summary>
            /// The card that the row damage is credited to.
            /// </summary>
            private readonly Card card;
            
            public RiggedEventRule(Unit unit, Card card) : base(unit) {
                this.card = card;
            }

            protected override List<Effect> Eval(TerminateUnit tu) {
                var result = new List<Effect>();
                // Damage goes to each unit that FilterUnits yields for the attacker's row,
                // including the attacker if it is listed.
                foreach (var unit in tu.AttackerUnit.Tile().Row().FilterUnits()) {
                    result.AddRange(unit.Damage(
                        AttackType.UNDEFINED, DamageType.COMBAT, 2, card));
                }
                return result;
            }
        }
    }
}
