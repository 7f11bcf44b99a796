/*
 * While the rule is active, each creature that enters the board with a card Ap of 2 or less has
 * its Ac set to 0. The trigger does not check which player owns the creature.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class EagerToBattle : PersistentRule
    {
        public EagerToBattle(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new EagerToBattleHaste());
            return new List<Effect>();
        }

        private class EagerToBattleHaste : AnyUnitEnterBoardRule
        {
            public EagerToBattleHaste()
            {
            }

            public override bool IsTrigger(SummonUnit e)
            {
                // Ap is read from the card type, not the unit, so current buffs do not count. For
                // example, a card Ap of 2 triggers the rule and a card Ap of 3 does not.
                return e.Unit.Card.IsCreature() && !(e.Unit.Card.Type.Ap > 2);
            }

            public override List<Effect> OnEnter(SummonUnit e)
            {
                return e.Unit.SetAc(0);
            }
        }
    }
}
