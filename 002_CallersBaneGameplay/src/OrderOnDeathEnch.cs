/*
 * Adds one order output for the caster when the enchanted unit is destroyed.
 */
namespace CallersBane.Gameplay {
    public class OrderOnDeathEnch : ResourceOnDeathEnchantmentRule {
        protected override ResourceType ResourceType() {
            return Gameplay.ResourceType.ORDER;
        }
    }
}
