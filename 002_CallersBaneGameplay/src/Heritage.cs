/*
 * Enchantment for the player's units that makes the unit's player draw 2 cards when the unit is
 * destroyed.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Heritage : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerUnitsSel();
        }
        
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new HeritageEffect(unit));
            return new List<Effect>();
        }
        
        internal class HeritageEffect : UnitDestroyedRule
        {
            internal Player player;
            
            public HeritageEffect(Unit unit) : base(unit)
            {
                // The player is captured at construction, not looked up when the unit is
                // destroyed.
                player = unit.Player();
            }
            
            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                // The draw effects are returned as the trigger's result.
                return player.DrawCards(2);
            }
        }
    }
}
