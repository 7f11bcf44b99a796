/*
 * Asks Surge.Of for an energy amount for the player, capped at Int32.MaxValue, and adds that
 * amount to both the unit's attack and health.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class MeltIronShell : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            var amount = Surge.Of(Player(), ResourceType.ENERGY, Int32.MaxValue);
            Add(new IncAp(unit, amount));
            Add(new IncHp(unit, amount));
            return new List<Effect>();
        }
    }
}
