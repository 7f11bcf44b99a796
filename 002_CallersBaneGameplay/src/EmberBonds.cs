/*
 * Enchantment that, before each attack phase, deals 3 magical damage to the unit, with the
 * enchantment's card as the source.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class EmberBonds : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new EmberBondsSelfDamage(unit, Card()));
            return new List<Effect>();
        }
        
        internal class EmberBondsSelfDamage : PreAttackPhaseRule
        {
            /// <summary>
            /// Captured at enchant time so that later damage keeps naming the enchantment's card.
            /// </summary>
            private readonly Card sourceCard;

            public EmberBondsSelfDamage(Unit unit, Card sourceCard)
                : base(unit)
            {
                this.sourceCard = sourceCard;
            }

            public override bool IsActive()
            {
                // Without an attack rule the rule is inactive, so a unit that cannot attack takes
                // no damage from it.
                return base.IsActive() && Unit().HasAttackRule();
            }

            public override List<Effect> Eval()
            {
                return Unit().Damage(AttackType.UNDEFINED, DamageType.MAGICAL, 3, sourceCard);
            }
        }
    }
}
