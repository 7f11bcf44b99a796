/*
 * A fading enchantment that lasts 3 rounds, counted on the active turn. It adds ReduceDamage(1)
 * and describes how many rounds remain.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class PotionOfResistance : FadingEnchantmentRule {
        
        public PotionOfResistance() : base(3, EvaluateTurn.ACTIVE, false) {}
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new ReduceDamage(unit, 1));
            return new List<Effect>();
        }
        
        public override EnchantmentInfo GetEnchantmentInfo() {
            // Picks singular or plural from the rounds left: 1 gives "For 1 round", 2 gives "For 2
            // rounds".
            string roundPlural = GetRoundsLeft() == 1 ? "round" : "rounds";
            return new EnchantmentInfo(Card().Type.Name, 
                "For " + GetRoundsLeft() + " " + roundPlural + 
                ", any damage dealt to enchanted unit is reduced to 1.", 
                                       GetEnchantmentType());
        }
    }
}
