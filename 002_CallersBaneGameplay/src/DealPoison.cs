/*
 * Two rules that poison a creature through damage events. DealPoison poisons the unit that this
 * unit damages, and BitterPoison poisons the attacker that hits this unit in melee. Both hand a
 * new PoisonEnchantment to EnchantmentRule.BuffUnit, with this unit's card as its source.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// A creature this unit damages and leaves alive is poisoned.
    /// </summary>
    public class DealPoison : DealUnitDamageRule
    {
        public DealPoison()
        {
        }

        public DealPoison(Unit unit) : base(unit)
        {
        }

        public override bool IsTrigger(DamageUnit e)
        {
            // The target must be a creature that is not destroyed, so a hit that killed it gives
            // no poison.
            return base.IsTrigger(e) && e.TargetUnit != null && e.TargetUnit.Card.IsCreature() && !e.TargetUnit.IsDestroyed();
        }

        public override List<Effect> Eval(DamageUnit e)
        {
            return EnchantmentRule.BuffUnit(new PoisonEnchantment(), e.TargetUnit, Card());
        }
    }

    /// <summary>
    /// A creature that damages this unit in melee and survives is poisoned.
    /// </summary>
    public class BitterPoison : UnitDamagedRule
    {
        public BitterPoison()
        {
        }

        public BitterPoison(Unit unit) : base(unit)
        {
        }

        protected override bool IsTrigger(DamageUnit e)
        {
            Unit attacker = e.AttackerUnit;
            // Ranged hits are skipped, and so are attackers that are removed, destroyed or not
            // creatures.
            return base.IsTrigger(e) && e.AttackType == AttackType.MELEE && attacker != null && !attacker.IsRemoved() &&
                   attacker.Card.IsCreature() && !attacker.IsDestroyed();
        }

        public override List<Effect> Eval(Effect trigger)
        {
            return EnchantmentRule.BuffUnit(new PoisonEnchantment(), ((DamageUnit)trigger).AttackerUnit, Card());
        }
    }
}
