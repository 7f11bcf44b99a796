/*
 * Enchantment for any creature that adds a SeedRule built from the card named Husk and applies a
 * buff that permanently adds the Undead subtype.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class HuskSeed : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new SeedRule(unit, Game.Cards.ByName("Husk")));
            // That buff's effects are returned as the enchant result.
            return StartbuffUnit(new AddPermanentSubTypeEnchantment(SubType.Undead), unit);
        }
    }
}
