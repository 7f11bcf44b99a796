/*
 * Enchantment for any creature that lowers the countdown by 2 and deals 1 magical damage once
 * right away, then attaches rules that repeat both at each turn begin.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DeathCapBerserk : EnchantmentRule
    {
        private const int AC_MOD_VALUE = -2;


        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new ModifyAcAtTurnBegin(unit, AC_MOD_VALUE));
            Add(new DamageAtTurnBegin(unit, DamageType.MAGICAL, 1, Card()));
            // Applying the change directly here makes it take effect at once, not only from the
            // next turn begin.
            List<Effect> effects = new List<Effect>(2);
            effects.AddRange(unit.ModifyAc(AC_MOD_VALUE));
            effects.AddRange(unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, 1, Card()));
            return effects;
        }
    }
}
