/*
 * Enchants any structure so that its armor drops by 2 and it takes 1 magical damage straight away,
 * and adds rules that repeat both at each turn begin.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    
    public class Overdrive : EnchantmentRule {
        
        private const int AC_MOD_VALUE = -2;
        
        protected override SelectableTiles SelectableTilesRaw() {
            return AllStructuresSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new ModifyAcAtTurnBegin(unit, AC_MOD_VALUE));
            Add(new DamageAtTurnBegin(unit, DamageType.MAGICAL, 1, Card()));
            
            var result = new List<Effect>(2);
            // These are the immediate effects of the cast; the added rules cover later turns.
            result.AddRange(unit.ModifyAc(AC_MOD_VALUE));
            result.AddRange(unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, 1, Card()));
            return result;
        }
    }
}
