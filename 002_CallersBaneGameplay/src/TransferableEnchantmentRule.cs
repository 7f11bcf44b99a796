using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// An enchantment that may move on to another unit. A copy keeps the player who cast the
    /// first one as its owner, and a source that was moved on does not return its card.
    /// </summary>
    public abstract class TransferableEnchantmentRule : EnchantmentRule
    {
        private readonly TransferableEnchantmentRule sourceRule;

        protected TransferableEnchantmentRule()
        {
        }

        protected TransferableEnchantmentRule(TransferableEnchantmentRule sourceRule)
        {
            this.sourceRule = sourceRule;
        }

        protected abstract List<Effect> OnEnchant(Player owner, Unit unit);

        protected sealed override List<Effect> Enchant(Unit unit)
        {
            return OnEnchant(Owner(), unit);
        }

        public Player Owner()
        {
            return sourceRule != null ? sourceRule.Owner() : Player();
        }

        public void SetTransferred()
        {
            PreventReturnCard();
        }
    }
}
