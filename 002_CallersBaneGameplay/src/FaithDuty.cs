/*
 * Enchantment for the player's units that attaches turn-end rules: one changes the opposing row's
 * countdown by 1, and one deals 1 SUPERIOR damage tied to the unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class FaithDuty : EnchantmentRule
    {
        const int AC_MOD_VALUE = 1;
        const int DAMAGE = 1;

        protected override SelectableTiles SelectableTilesRaw()
        {
            return PlayerUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new ModifyOpposingRowAcAtTurnEnd(unit, AC_MOD_VALUE));
            Add(new DamageAtTurnEnd(unit, DamageType.SUPERIOR, DAMAGE, Card()));
            return new List<Effect>();
        }
    }
}
