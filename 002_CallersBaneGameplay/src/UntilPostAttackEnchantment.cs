/*
 * Makes an enchantment last only until its unit's attack is over. When the enchantment is
 * evaluated, it also adds a phase rule to its unit, and at POST_ATTACK that rule takes the
 * enchantment back off.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// An enchantment that removes itself in its unit's next post-attack phase.
    /// </summary>
    public abstract class UntilPostAttackEnchantment : EnchantmentRule
    {
        protected override List<Effect> Evaluate(DataMap data)
        {
            List<Effect> effects = base.Evaluate(data);
            Rules().Add(new RemoveAtPostAttack(this));
            return effects;
        }

        private class RemoveAtPostAttack : PhaseRule
        {
            /// <summary>
            /// The enchantment to remove; the phase rule is bound to this enchantment's unit.
            /// </summary>
            private readonly EnchantmentRule rule;

            public RemoveAtPostAttack(EnchantmentRule rule) : base(rule.Unit())
            {
                this.rule = rule;
            }

            public override Phase GetPhase()
            {
                return Phase.POST_ATTACK;
            }

            public override List<Effect> Eval()
            {
                rule.Unit().RemoveEnchantmentRule(rule);
                return new List<Effect>();
            }
        }
    }
}
