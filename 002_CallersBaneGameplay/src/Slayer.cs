using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// A creature that survives damage from this unit is destroyed. Units with Ward are
    /// unslayable.
    /// </summary>
    public class Slayer : DealUnitDamageRule
    {
        public Slayer()
        {
        }

        public Slayer(Unit unit) : base(unit)
        {
        }

        public override bool IsTrigger(DamageUnit e)
        {
            Unit target = e.TargetUnit;
            return base.IsTrigger(e) && target != null && target.Card.IsCreature() && !target.IsDestroyed() &&
                   !target.ModifierRules().Any(r => r is WardUnit);
        }

        public override List<Effect> Eval(DamageUnit e)
        {
            return e.TargetUnit.Kill(Unit());
        }
    }
}
