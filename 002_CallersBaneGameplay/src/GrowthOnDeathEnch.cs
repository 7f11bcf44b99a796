namespace CallersBane.Gameplay
{
    public class GrowthOnDeathEnch : ResourceOnDeathEnchantmentRule
    {
        protected override ResourceType ResourceType()
        {
            return CallersBane.Gameplay.ResourceType.GROWTH;
        }
    }
}
