/*
 * Enchantment for any creature that deals 1 magical damage to each of the caster's other living
 * structures and gives the unit +1 attack and +1 health per structure.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class GolemSkin : EnchantmentRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            List<Effect> ret = new List<Effect>();
            List<Unit> units = Player().UnitFilter().Structures().Exclude(unit).IsAlive().Units();
            foreach (Unit u in units)
            {
                ret.AddRange(u.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, 1, Card()));
            }

            // Example: three such structures give +3/+3, and none gives +0/+0.
            Add(new IncAp(unit, units.Count));
            Add(new IncHp(unit, units.Count));
            return ret;
        }
    }
}
