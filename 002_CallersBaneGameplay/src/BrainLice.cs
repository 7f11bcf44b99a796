/*
 * Can target any creature. It attaches a rule that draws one card when that creature is destroyed,
 * then poisons the creature with a PoisonEnchantment credited to this card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the brainLice card.
    public class BrainLice : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            // Player() is the enchantment's player, so the card is drawn by the caster even when
            // the creature belongs to the opponent.
            Add(new BrainLiceEffect(unit, Player()));
            BuffUnit(new PoisonEnchantment(), unit, Card());
            return new List<Effect>();
        }

        internal class BrainLiceEffect : UnitDestroyedRule {
            private readonly Player player;

            public BrainLiceEffect(Unit unit, Player player) : base(unit) {
                this.player = player;
            }

            protected override List<Effect> Eval(RemoveUnit trigger) {
                return player.DrawCards(1);
            }
        }
    }
}
