/*
 * Base for enchantments that remove themselves after a set number of rounds. On each turn selected
 * by evaluateTurn, the counter is decremented at main begin, or at main end when fadeOnRoundEnd is
 * true. The rule is removed once the counter reaches 0 or below.
 */
namespace CallersBane.Gameplay
{
    public abstract class FadingEnchantmentRule : EnchantmentRule
    {
        private int roundsLeft;
        private readonly bool fadeOnRoundEnd;
        private readonly EvaluateTurn evaluateTurn;

        public FadingEnchantmentRule(int rounds, EvaluateTurn evaluateTurn, bool fadeOnRoundEnd)
        {
            roundsLeft = rounds;
            this.fadeOnRoundEnd = fadeOnRoundEnd;
            this.evaluateTurn = evaluateTurn;
        }

        public override void OnMainBegin(bool isActiveTurn)
        {
            // The base hook runs first, even on turns that do not count toward fading.
            base.OnMainBegin(isActiveTurn);
            if (!Applies(evaluateTurn, isActiveTurn))
            {
                return;
            }
            if (!fadeOnRoundEnd)
            {
                // Example: with rounds 2, removal happens on the second counted turn; with rounds
                // 0 or less, it happens on the first.
                if (--roundsLeft <= 0)
                    Unit().RemoveEnchantmentRule(this);
            }
        }

        public override void OnMainEnd(bool isActiveTurn)
        {
            base.OnMainEnd(isActiveTurn);
            if (!Applies(evaluateTurn, isActiveTurn))
            {
                return;
            }
            if (fadeOnRoundEnd)
            {
                if (--roundsLeft <= 0)
                    Unit().RemoveEnchantmentRule(this);
            }
        }

        public int GetRoundsLeft()
        {
            return roundsLeft;
        }
    }
}
