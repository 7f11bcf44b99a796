/*
 * Activated abilities gated on a unit's countdown (Ac). Uhu and WingsSorceress can be used only at
 * countdown 0, cost nothing and reset the countdown as their returned effect. WindupAutomaton is
 * usable only while its countdown is nonzero, costs 3 Energy and turns the remaining countdown
 * into attack for the turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public class Uhu : AbilityRule
    {
        protected override bool IsAbilityActive()
        {
            return Unit().Ac() == 0;
        }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return NoSel();
        }

        protected override List<Effect> Eval(DataMap data)
        {
            // The Energy gain equals the number of Gravelock units the player controls: three
            // Gravelocks add 3 to current Energy. It is applied directly, and only the countdown
            // reset is returned as effects.
            int count = Player().UnitFilter().SubType(SubType.Gravelock).Count();
            Player().Available.Inc(ResourceType.ENERGY, count);

            return Unit().ResetAc();
        }

        protected override DisplayInfo GetDisplayInfo()
        {
            return new DisplayInfo(
                "Increase Energy",
                "Increase your current Energy by the number of Gravelocks you control.");
        }

        public override Resources Cost()
        {
            return FREE;
        }
    }

    public class WindupAutomaton : AbilityRule
    {
        private static readonly Resources cost = new Resources(ResourceType.ENERGY, 3);

        protected override bool IsAbilityActive()
        {
            return Unit().Ac() != 0;
        }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles();
        }

        protected override List<Effect> Eval(DataMap data)
        {
            // The bonus reads the countdown before SetAc(0), so the order matters: a countdown of
            // 4 gives +4 AP and then leaves the countdown at 0.
            EnchantmentRule.BuffUnit(new IncApUntilEndOfTurnEnchantment(Unit().Ac()), Unit(), Card());
            return Unit().SetAc(0);
        }

        protected override DisplayInfo GetDisplayInfo()
        {
            return new DisplayInfo("Pay 3 Energy", "Pay 3 Energy to increase Attack by Countdown until end of turn. Countdown is set to 0.");
        }

        public override Resources Cost()
        {
            return cost;
        }
    }

    public class WingsSorceress : AbilityRule
    {
        protected override bool IsAbilityActive()
        {
            return Unit().Ac() == 0;
        }

        protected override List<Effect> Eval(DataMap data)
        {
            // The target comes from the first tile in the ability's data, and its disenchantable
            // enchantments are removed directly rather than through returned effects.
            data.Tile1(Game).Unit.RemoveDisenchantables();

            return Unit().ResetAc();
        }

        protected override DisplayInfo GetDisplayInfo()
        {
            return new DisplayInfo("Purify", "Remove enchantments and effects from target unit.");
        }

        public override Resources Cost()
        {
            return FREE;
        }
    }
}
