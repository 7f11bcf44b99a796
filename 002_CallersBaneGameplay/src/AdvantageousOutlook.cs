/*
 * Card spell that sifts up to three cards from the player's library: the picked card goes to hand
 * and the rest go back into the library at random positions. If the pick was a spell, every Knight
 * the player controls gets +2 Attack until end of turn. The sift is registered with SiftRule and
 * resolves later, so Eval itself returns no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class AdvantageousOutlook : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
            SiftRule.AddRuleToGame(new AdvantageousOutlookSift(Player(), Card()));
            return new List<Effect>();
        }

        internal class AdvantageousOutlookApEnch : UntilEndOfTurnEnchantment
        {
            private const int amount = 2;

            protected override List<Effect> Enchant(Unit unit)
            {
                Add(new IncAp(unit, amount));
                return new List<Effect>();
            }

            public override EnchantmentInfo GetEnchantmentInfo()
            {
                return new EnchantmentInfo("Advantageous Outlook", "This unit's Attack is increased by 2 until end of turn.", GetEnchantmentType());
            }
        }

        private class AdvantageousOutlookSift : Sift
        {
            private readonly Card card;

            public AdvantageousOutlookSift(Player player, Card card)
                : base(player, 3, new FromLibrary(), new ToHand(), new ToLibraryRandomly())
            {
                this.card = card;
            }

            protected override List<Effect> OnPicked(Card picked, List<Card> discarded)
            {
                var eval = new List<Effect>();
                if (picked.IsSpell())
                {
                    foreach (Unit unit in Player().UnitFilter().SubType(SubType.Knight))
                    {
                        // Each buff names the spell's card as its source, and the +2 lasts only as
                        // long as UntilEndOfTurnEnchantment keeps it.
                        eval.AddRange(EnchantmentRule.BuffUnit(new AdvantageousOutlookApEnch(), unit, card));
                    }
                }

                return eval;
            }
        }
    }
}
