using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Reacts once when its unit is removed as destroyed: OnTerminate when damage killed it, or
    /// OnDestroy when it died otherwise. Both run when the unit leaves the board.
    /// </summary>
    public abstract class UnitTerminatedOrDestroyedRule : EventRule
    {
        private TerminateUnit terminated;

        protected UnitTerminatedOrDestroyedRule()
        {
        }

        protected UnitTerminatedOrDestroyedRule(Unit unit) : base(unit)
        {
        }

        public abstract List<Effect> OnDestroy(RemoveUnit e);

        public abstract List<Effect> OnTerminate(TerminateUnit e);

        public override bool TriggerAfterDeath()
        {
            return true;
        }

        public override bool IsTrigger(Effect e)
        {
            if (e is TerminateUnit t)
            {
                return ReferenceEquals(t.TargetUnit, Unit());
            }
            return e is RemoveUnit r && ReferenceEquals(r.Unit, Unit()) && r.RemovalType == RemovalType.DESTROY;
        }

        public override List<Effect> Eval(Effect trigger)
        {
            if (trigger is TerminateUnit t)
            {
                terminated = t;
                return new List<Effect>();
            }
            return terminated != null ? OnTerminate(terminated) : OnDestroy((RemoveUnit)trigger);
        }
    }
}
