/*
 * Enchants any creature with a damage-dealing rule that heals the unit whenever that rule fires.
 * The heal is credited to the enchantment's card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
public class LeechingRing : EnchantmentRule {
    protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
    }
    
    protected override List<Effect> Enchant(Unit unit) {
        Add(new LeechingRingEffect(unit, Card()));
        return new List<Effect>();
    }
    
    internal class LeechingRingEffect : DealDamageRule {
        private readonly Card sourceCard;
        
        public LeechingRingEffect(Unit p, Card sourceCard) : base(p) {
            this.sourceCard = sourceCard;
        }
        
        public override List<Effect> Eval(Effect trigger) {
            var unit = Unit();
            // The heal equals the unit's attack when the rule fires, so a unit with 3 attack heals
            // 3.
            return unit.Heal(null, unit.Ap(), sourceCard);
        }
    }
}
}
