using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Enchants one of the player's creatures with +1 Health. A StagHeartModifier counts these.
    /// </summary>
    public class StagHeart : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncHp(unit, 1));
            return new List<Effect>();
        }
    }
}
