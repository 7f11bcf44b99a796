/*
 * Enchantment for the player's units that adds a SeedRule built from the card looked up by the
 * name Illthorn.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IllthornSeed : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerUnitsSel();
        }
        
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new SeedRule(unit, Game.Cards.ByName("Illthorn")));
            return new List<Effect>();
        }
    }
}
