/*
 * Enchants any unit so that it heals 2 whenever a spell is played whose color matches the color of
 * the unit's tile.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class ResonantHelm : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllUnitsSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new ResonantHelmHealing(unit, Card()));
            return new List<Effect>();
        }
        
        internal class ResonantHelmHealing : CardPlayedRule {
            private readonly Card card;
            
            public ResonantHelmHealing(Unit unit, Card card) : base(unit) {
                this.card = card;
            }

            protected override bool IsTrigger(CardPlayed e) {
                // The helm's own card is excluded, so casting it does not trigger a heal; any
                // other spell of the matching color does.
                return e.Card != card 
                        && e.Color.Equals(Unit().Tile().Color) 
                        && e.Card.IsSpell();
            }

            public override List<Effect> Eval(Effect trigger) {
                return Unit().Heal(null, 2, card);
            }
        }
    }
}
