/*
 * Answers melee damage to its unit by damaging the attacker in return. IsTrigger keeps only melee
 * hits from an attacker still on the board, and Eval sends back the fixed amount as physical
 * damage, with the damaged unit and its card as the source.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Deals the amount back as physical damage to a melee attacker that damaged the unit.
    /// </summary>
    public class Spiky : UnitDamagedRule
    {
        private readonly int amount;

        public Spiky(int amount)
        {
            this.amount = amount;
        }

        public Spiky(Unit unit, int amount) : base(unit)
        {
            this.amount = amount;
        }

        protected override bool IsTrigger(DamageUnit e)
        {
            // Damage with no attacker unit, or of any attack type but MELEE, never triggers the
            // return hit.
            return base.IsTrigger(e) && e.AttackerUnit != null && !e.AttackerUnit.IsRemoved() &&
                   e.AttackType == AttackType.MELEE;
        }

        public override List<Effect> Eval(Effect trigger)
        {
            DamageUnit e = (DamageUnit)trigger;
            // The attacker may be destroyed between the trigger check and evaluation; then nothing
            // is dealt.
            if (e.AttackerUnit.IsDestroyed())
            {
                return new List<Effect>();
            }
            // The attack type passed is UNDEFINED, not MELEE, which the trigger check above
            // requires.
            return e.AttackerUnit.Damage(e.TargetUnit, AttackType.UNDEFINED, DamageType.PHYSICAL, amount, e.TargetUnit.Card);
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }
}
