namespace platform.model.entity.card
{
    /// <summary>
    /// The rarities a card type's rarity number stands for, by that number.
    /// </summary>
    public enum Rarity
    {
        COMMON = 0,
        UNCOMMON = 1,
        RARE = 2
    }
}
