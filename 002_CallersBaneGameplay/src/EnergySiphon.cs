/*
 * Enchantment for any creature that gives the unit -1 attack and -1 health and adds 3 of a chosen
 * resource, ENERGY by default, to the available pool of this rule's player.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class EnergySiphon : EnchantmentRule
    {
        private readonly ResourceType resource;

        public EnergySiphon() : this(ResourceType.ENERGY) { }

        public EnergySiphon(ResourceType resource)
        {
            this.resource = resource;
        }


        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncAp(unit, -1));
            Add(new IncHp(unit, -1));
            // Granted once, when the enchantment is applied.
            Player().Available.Inc(resource, 3);
            return new List<Effect>();
        }
    }
}
