/*
 * An enchantment that applies no effects to its unit, returning an empty effect list each time,
 * and only reports info built from the single rule it was given.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    [SetupClass]
    public class SetupInfoEnchantment : EnchantmentRule
    {
        private readonly List<Rule> rules = new List<Rule>();

        public SetupInfoEnchantment(Rule rule)
        {
            this.rules.Add(rule);
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            return new List<Effect>();
        }

        public override global::CallersBane.Gameplay.EnchantmentInfo GetEnchantmentInfo()
        {
            return EnchantmentUtil.BuildInfo(this, rules);
        }
    }
}
