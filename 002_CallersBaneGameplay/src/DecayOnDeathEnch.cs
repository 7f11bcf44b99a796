/*
 * Selects DECAY as the resource for the shared on-death resource enchantment base.
 */
namespace CallersBane.Gameplay
{
    public class DecayOnDeathEnch : ResourceOnDeathEnchantmentRule
    {
        protected override ResourceType ResourceType()
        {
            return CallersBane.Gameplay.ResourceType.DECAY;
        }
    }
}
