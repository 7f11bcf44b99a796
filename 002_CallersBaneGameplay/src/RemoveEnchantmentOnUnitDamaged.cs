using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Removes the enchantment from the unit the first time the unit is hit, counting hits that
    /// were fully absorbed.
    /// </summary>
    public class RemoveEnchantmentOnUnitDamaged : UnitDamagedRule
    {
        private readonly EnchantmentRule enchantment;

        public RemoveEnchantmentOnUnitDamaged(Unit unit, EnchantmentRule enchantment) : base(unit)
        {
            this.enchantment = enchantment;
        }

        protected override bool IsTrigger(DamageUnit e)
        {
            return ReferenceEquals(e.TargetUnit, Unit()) && (e.Amount > 0 || e.DamageAmountBeforeAbsorption > 0) &&
                   Unit().EnchantmentRules().Contains(enchantment);
        }

        public override List<Effect> Eval(Effect trigger)
        {
            Unit().RemoveEnchantmentRule(enchantment);
            return new List<Effect>();
        }
    }
}
