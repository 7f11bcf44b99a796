/*
 * On each RemoveUnit of another creature, this rule lowers its own unit's countdown by one through
 * ModifyAc.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Lowers the unit's countdown by 1 whenever another creature is destroyed.
    /// </summary>
    public class DecCountdownOnCreatureDeath : AnyUnitDestroyedRule
    {
        public DecCountdownOnCreatureDeath()
        {
        }

        public DecCountdownOnCreatureDeath(Unit unit) : base(unit)
        {
        }

        public override bool IsTrigger(RemoveUnit e)
        {
            // The rule ignores its own unit's removal, and it does nothing once its unit is
            // removed or the unit's countdown is disabled.
            return base.IsTrigger(e) && !ReferenceEquals(e.Unit, Unit()) && e.Unit.Card.IsCreature() &&
                   !Unit().IsRemoved() && Unit().AcEnabled();
        }

        protected override List<Effect> Eval(RemoveUnit e)
        {
            return Unit().ModifyAc(-1);
        }
    }
}
