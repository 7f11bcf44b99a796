/*
 * Enchantment whose attack bonus starts at 0, grows by 1 for each ally that enters the board, and
 * is set back to 0 at every main phase begin, on either player's turn.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class EarthbornKeeper : EnchantmentRule
    {
        /// <summary>
        /// Shared with the event rule, which raises it. It is set in Enchant, so OnMainBegin
        /// depends on Enchant having run first.
        /// </summary>
        private IncAp apModifier;

        protected override List<Effect> Enchant(Unit unit)
        {
            apModifier = new IncAp(unit, 0);
            Add(apModifier);
            Add(new EarthbornKeeperEventRule(unit, apModifier));
            return new List<Effect>();
        }

        public override void OnMainBegin(bool isActiveTurn)
        {
            apModifier.SetAmount(0);
            base.OnMainBegin(isActiveTurn);
        }

        class EarthbornKeeperEventRule : AllyEnterBoardRule
        {
            private readonly IncAp apModifier;

            public EarthbornKeeperEventRule(Unit unit, IncAp apModifier)
                : base(unit)
            {
                this.apModifier = apModifier;
            }

            public override List<Effect> OnEnter(SummonUnit trigger)
            {
                // Example: two allies summoned since the last main begin take the bonus from 0 to
                // 2.
                apModifier.SetAmount(apModifier.Amount() + 1);
                return new List<Effect>();
            }
        }
    }
}
