/*
 * Attaches a rule that heals the enchanted unit by 2 whenever an enchantment card other than the
 * cloak's own card is played with a color matching the unit's tile.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the cloakOfTheEarthborn card.
    public class CloakOfTheEarthborn : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new CloakOfTheEarthbornEnch(unit, Card()));
            return new List<Effect>();
        }

        internal class CloakOfTheEarthbornEnch : CardPlayedRule {
            private readonly Card card;

            public CloakOfTheEarthbornEnch(Unit unit, Card card)
                    : base(unit) {
                this.card = card;
            }

            protected override bool IsTrigger(CardPlayed e) {
                // The tile's color is compared with the CardPlayed color, so only cards played
                // under the matching color count.
                bool colorMatch = Unit().Tile().Color.Equals(e.Color);
                // The cloak's own card is excluded, so playing it never triggers its own heal.
                return e.Card != card && e.Card.IsEnchantment()
                        && colorMatch;
            }

            public override List<Effect> Eval(Effect trigger) {
                return Unit().Heal((Tile) null, 2, card);
            }
        }
    }
}
