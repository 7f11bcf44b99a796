/*
 * Selects ENERGY as the resource for the shared on-death resource enchantment base.
 */
namespace CallersBane.Gameplay
{
    public class EnergyOnDeathEnch : ResourceOnDeathEnchantmentRule
    {
        protected override ResourceType ResourceType()
        {
            return CallersBane.Gameplay.ResourceType.ENERGY;
        }
    }
}
