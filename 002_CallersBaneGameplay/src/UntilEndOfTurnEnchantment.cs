namespace CallersBane.Gameplay
{
    /// <summary>
    /// An enchantment that removes itself at the end of the turn it was given in, or with
    /// EvaluateTurn.ACTIVE at the end of its unit's owner's turn.
    /// </summary>
    public abstract class UntilEndOfTurnEnchantment : FadingEnchantmentRule
    {
        protected UntilEndOfTurnEnchantment() : this(EvaluateTurn.ACTIVE_PASSIVE)
        {
        }

        protected UntilEndOfTurnEnchantment(EvaluateTurn evaluateTurn) : base(1, evaluateTurn, true)
        {
        }
    }
}
