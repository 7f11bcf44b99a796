/*
 * Lasts 6 rounds and registers a board-entry rule. Each time a creature enters the board, the
 * player it belongs to gains 1 of the stored resource type. That type is SPECIAL unless another
 * one is passed to the constructor.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BuddingRetreat : PersistentRule
    {
        private readonly ResourceType resource;

        public BuddingRetreat() : this(ResourceType.SPECIAL)
        {
        }

        public BuddingRetreat(ResourceType resource) : base(6)
        {
            this.resource = resource;
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new BuddingRetreatRule(resource));
            return new List<Effect>();
        }

        private class BuddingRetreatRule : AnyUnitEnterBoardRule
        {
            private readonly ResourceType resource;

            public BuddingRetreatRule(ResourceType resource)
            {
                this.resource = resource;
            }

            public override bool IsTrigger(SummonUnit e)
            {
                // Keeps the base check and also requires the entering unit's card to be a
                // creature, so a non-creature unit yields no resource.
                return base.IsTrigger(e) && e.Unit.Card.IsCreature();
            }

            public override List<Effect> OnEnter(SummonUnit e)
            {
                // The resource goes straight into the available pool instead of being returned as
                // an effect, which is why the returned list is empty.
                e.Unit.Player().Available.Inc(resource, 1);
                return new List<Effect>();
            }
        }
    }
}
