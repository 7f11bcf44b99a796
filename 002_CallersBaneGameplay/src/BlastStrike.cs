/*
 * Gives any creature a rule that fires when its DealDamageRule base fires. The rule deals 1
 * magical damage to each unit adjacent to the damaged tile. Idol damage never triggers it.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the pathlightSword card.
    public class BlastStrike : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new BlastStrikeEventRule(unit));
            return new List<Effect>();
        }

        internal class BlastStrikeEventRule : DealDamageRule {
            public BlastStrikeEventRule(Unit unit) : base(unit) {
            }

            public override bool IsTrigger(DamageIdol e) {
                return false;
            }

            public override List<Effect> Eval(Effect trigger) {
                // The cast relies on idol damage being rejected by IsTrigger(DamageIdol), so only
                // unit damage arrives here.
                DamageUnit damage = (DamageUnit) trigger;
                var effects = new List<Effect>();
                // Neighbours are taken around the damaged tile, so the attacker is hit too when it
                // stands next to its target.
                foreach (Unit unit in damage.TargetTile.Adjacent().FilterUnits()) {
                    effects.AddRange(unit.Damage(AttackType.MELEE, DamageType.MAGICAL, 1,
                            unit.Card));
                }
                return effects;
            }
        }
    }
}
