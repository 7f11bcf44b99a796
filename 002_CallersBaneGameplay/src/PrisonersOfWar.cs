/*
 * Draws three creatures for the caster: the next one with a growth cost, then the next with an
 * energy cost, then the next with a decay cost. It then grants 1 special resource. Each draw goes
 * through CardUtil.DrawNextOf with a per-resource predicate, and nothing is returned as effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class PrisonersOfWar : UntargetedSpell
    {
        /// <summary>
        /// The predicates hold only their resource type, so one static instance per type is reused
        /// by every cast.
        /// </summary>
        private static readonly PrisonerPredicate Growth = new PrisonerPredicate(ResourceType.GROWTH);
        private static readonly PrisonerPredicate Energy = new PrisonerPredicate(ResourceType.ENERGY);
        private static readonly PrisonerPredicate Decay = new PrisonerPredicate(ResourceType.DECAY);

        protected override List<Effect> Eval()
        {
            // Draws run in the fixed order growth, energy, decay.
            CardUtil.DrawNextOf(Player(), Growth.Include);
            CardUtil.DrawNextOf(Player(), Energy.Include);
            CardUtil.DrawNextOf(Player(), Decay.Include);
            Player().Available.Inc(ResourceType.SPECIAL, 1);
            return new List<Effect>();
        }

        private class PrisonerPredicate
        {
            private readonly ResourceType resourceType;

            public PrisonerPredicate(ResourceType resourceType)
            {
                this.resourceType = resourceType;
            }

            public bool Include(Card card)
            {
                // A card matches when it is a creature whose cost has a positive amount of the
                // given resource; a creature costing 0 of it is skipped.
                return card.IsCreature() && card.Cost().Get(resourceType) > 0;
            }
        }
    }
}
