/*
 * Gives the unit an IncAp and an IncHp that both start at 0, plus a rule that adds 1 to each
 * whenever an Undead-subtype unit of the same player is destroyed. For example, three such deaths
 * give +3 AP and +3 HP.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the corpseStrider card.
    public class CorpseStrider : EnchantmentRule {
        private IncAp ap;
        private IncHp hp;

        protected override List<Effect> Enchant(Unit unit) {
            // The same instances are handed to the event rule, and its SetAmount calls change the
            // stats through the rules added here.
            ap = new IncAp(unit, 0);
            Add(ap);
            hp = new IncHp(unit, 0);
            Add(hp);

            Add(new CorpseStriderEventRule(unit, ap, hp));
            return new List<Effect>();
        }

        private class CorpseStriderEventRule : AnyUnitDestroyedRule {
            private readonly IncAp ap;
            private readonly IncHp hp;

            public CorpseStriderEventRule(Unit unit, IncAp ap, IncHp hp)
                    : base(unit) {
                this.ap = ap;
                this.hp = hp;
            }

            public override bool IsTrigger(RemoveUnit e) {
                // Base trigger checks come first; ownership is compared by Player(), and the
                // Undead check is made on the removed unit.
                return base.IsTrigger(e) &&
                        e.Unit.Player() == Unit().Player() && e.Unit.IsSubType(SubType.Undead);
            }

            protected override List<Effect> Eval(RemoveUnit trigger) {
                ap.SetAmount(ap.Amount() + 1);
                hp.SetAmount(hp.Amount() + 1);
                return new List<Effect>();
            }
        }
    }
}
