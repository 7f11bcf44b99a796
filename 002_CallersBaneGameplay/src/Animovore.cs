/*
 * Can only target the caster's own units. It attaches a rule that fires when any unit is destroyed
 * on a tile adjacent to the enchanted unit. The rule then draws one card for the player who owned
 * the unit when it was enchanted, and deals 1 superior damage to the enchanted unit itself,
 * credited to this card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for Animovore.
    public class Animovore : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return PlayerUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new AnimovoreEventRule(unit, Card()));
            return new List<Effect>();
        }

        internal class AnimovoreEventRule : AnyUnitDestroyedRule {
            internal readonly Player player;

            internal readonly Card card;

            public AnimovoreEventRule(Unit unit, Card card) : base(unit) {
                this.player = unit.Player();
                this.card = card;
            }

            public override bool IsTrigger(RemoveUnit e) {
                // Adjacency is checked against the enchanted unit's current tile when the event
                // happens, not the tile it stood on when enchanted.
                return base.IsTrigger(e) && e.Tile.IsAdjacentTo(Tile());
            }

            protected override List<Effect> Eval(RemoveUnit trigger) {
                List<Effect> effects = player.DrawCards(1);
                effects.AddRange(Unit().Damage(AttackType.UNDEFINED, DamageType.SUPERIOR,
                        1, card));
                return effects;
            }
        }
    }
}
