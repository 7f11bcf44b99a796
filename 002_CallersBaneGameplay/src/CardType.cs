namespace CallersBane.Gameplay
{
    /// <summary>
    /// The four kinds of card.
    /// </summary>
    public enum CardKind { SPELL, ENCHANTMENT, CREATURE, STRUCTURE }

    /// <summary>
    /// Describes how a specific enchantment behaves.
    /// </summary>
    public enum EnchantmentType
    {
        /// <summary>
        /// The same kind of enchantment will replace an existing enchantment.
        /// </summary>
        ENCHANTMENT,
        /// <summary>
        /// One copy of the enchantment per enemy will be created prior to main begin.
        /// </summary>
        STARTBUFF,
        /// <summary>
        /// Multiple copies of the same card in play will stack, and all enchantments in play receive the enchantment directly.
        /// </summary>
        BUFF
    }
}
