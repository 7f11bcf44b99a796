/*
 * Lasts 5 rounds. Each time a creature enters the board, one other creature of the same player
 * with Ac above zero is picked by Choice and has its Ac lowered by 1. If there is no such
 * creature, nothing happens.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class ClandestineOrchard : PersistentRule
    {
        public ClandestineOrchard() : base(5)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new ClandestineOrchardRule());
            return new List<Effect>();
        }

        private class ClandestineOrchardRule : AnyUnitEnterBoardRule
        {
            public ClandestineOrchardRule()
            {
            }

            public override bool IsTrigger(SummonUnit e)
            {
                return e.Unit.Card.IsCreature();
            }

            public override List<Effect> OnEnter(SummonUnit e)
            {
                // Exclude removes the creature that just entered, so it can never pick itself.
                // AcAboveZero leaves out units already at 0.
                var selected = e.Unit.Player().UnitFilter().Creatures().AcAboveZero().Exclude(e.Unit).Choice();
                if (selected == null)
                {
                    return new List<Effect>();
                }

                return selected.ModifyAc(-1);
            }
        }
    }
}
