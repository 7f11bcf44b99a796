/*
 * Enchantment that adds a Pillage rule; its Eval, called with a DamageIdol event, adds 1 energy to
 * the unit's player's output.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class ExtractorDevice : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new PillageIncreaseEnergyBy1(unit));
            return new List<Effect>();
        }

        class PillageIncreaseEnergyBy1 : Pillage
        {
            public PillageIncreaseEnergyBy1(Unit unit)
                : base(unit) { }

            public override List<Effect> Eval(DamageIdol e)
            {
                // The gain is applied directly, so the rule returns no effects.
                Unit().Player().Output.Inc(ResourceType.ENERGY, 1);
                return new List<Effect>();
            }
        }
    }
}
