namespace platform.model.entity.marketplace
{
    /// <summary>
    /// One card type on offer, at one level when the listing is by level, with the lowest price
    /// asked for it.
    /// </summary>
    public class MarketplaceTypeAvailability
    {
        private short? type;
        private sbyte? level;
        private int price;

        public void SetType(short? type)
        {
            this.type = type;
        }

        public void SetLevel(sbyte? level)
        {
            this.level = level;
        }

        public void SetPrice(int price)
        {
            this.price = price;
        }

        public int GetPrice()
        {
            return price;
        }
    }
}
