/*
 * Sets a target player's resource output, either for one given type or for every resource type the
 * deck uses, and then copies output into available.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public class ResourcesSetup : InitSetup
    {
        private readonly int amount;
        private readonly ResourceType? type;

        public ResourcesSetup(Target target, int amount)
            : base(target)
        {
            this.amount = amount;
            type = null;
        }

        public ResourcesSetup(Target target, ResourceType type, int amount)
            : base(target)
        {
            this.amount = amount;
            this.type = type;
        }

        public ResourceType? GetResourceType() { return type; }

        public int GetAmount() { return amount; }

        public override List<Effect> OnInit(Game game)
        {
            Player p = GetPlayer(game);
            if (!type.HasValue)
            {
                // Only the deck's types get the amount. A deck using GROWTH and ORDER with amount
                // 3 ends with 3 output of each, while DECAY and ENERGY keep their earlier values.
                IReadOnlyList<ResourceType> r = p.Deck.GetResources();
                if (r.Contains(ResourceType.DECAY))
                {
                    p.Output.Set(ResourceType.DECAY, amount);
                }
                if (r.Contains(ResourceType.ENERGY))
                {
                    p.Output.Set(ResourceType.ENERGY, amount);
                }
                if (r.Contains(ResourceType.GROWTH))
                {
                    p.Output.Set(ResourceType.GROWTH, amount);
                }
                if (r.Contains(ResourceType.ORDER))
                {
                    p.Output.Set(ResourceType.ORDER, amount);
                }
                // Available is copied from output after the sets, so both hold the same values
                // when init ends.
                p.Available.Set(p.Output);
            }
            else
            {
                // When a type is given, only that type is set, whether or not the deck uses it.
                p.Output.Set(type.Value, amount);
                p.Available.Set(p.Output);
            }

            return new List<Effect>();
        }
    }
}
