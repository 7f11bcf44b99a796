/*
 * On any unit, attaches a rule that reacts to its idol damage only when that damage counts as
 * combat damage. Every other idol of the damaged idol's owner then takes 1 damage, credited to
 * this card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the callers bane card.
    [RuleName("CallersBane")]
    public class CallersBaneEnchantment : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new CallersBaneRule(unit, Card()));
            return new List<Effect>();
        }

        internal class CallersBaneRule : DealIdolDamageRule {
            // Permanently-damaged idol card.
            private readonly Card card;

            // Amount of damage dealt to other idols if combat idol damage.
            private const int DamageAmount = 1;

            public CallersBaneRule(Unit unit, Card card) : base(unit) {
                this.card = card;
            }

            public override bool IsTrigger(DamageIdol e) {
                // Damage that DamageUtil.IsCombatDamage does not treat as combat is ignored.
                return base.IsTrigger(e) && DamageUtil.IsCombatDamage(Game, e.DamageType);
            }

            public override List<Effect> Eval(DamageIdol di) {
                // Idols are matched by Position, not by reference. For example, if the idol at
                // position 2 of five is hit, positions 0, 1, 3 and 4 each take 1.
                int position = di.Idol.Position;
                var effects = new List<Effect>();
                // The owner is looked up from the damaged idol's Color, so the spread lands on
                // that player's idols, not on the enchanted unit's owner.
                foreach (Idol idol in Game.PlayerFor(di.Idol.Color).Board.Idols) {
                    if (idol.Position != position) {
                        effects.AddRange(idol.Damage(DamageAmount, card));
                    }
                }
                return effects;
            }
        }
    }
}
