/*
 * Holds the outcome of a finished game: gold rewards for white and black, optional challenge info
 * and card lists. Its fluent setters change and return the same object.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Rewards
    {
        public readonly GoldReward WhiteReward;
        public readonly GoldReward BlackReward;

        public ChallengeInfo ChallengeInfo;
        public List<Card> CardRewards;
        public List<Card> LoserCardRewards;
        /// <summary>
        /// Used only for NoReward. Both gold rewards are all zero and the card lists stay null.
        /// </summary>
        private Rewards()
        {
            WhiteReward = new GoldReward();
            BlackReward = new GoldReward();
            ChallengeInfo = null;
        }

        public Rewards(GoldReward whiteReward, GoldReward blackReward)
        {
            WhiteReward = whiteReward;
            BlackReward = blackReward;
            ChallengeInfo = null;
        }

        /// <summary>
        /// The Set methods change this instance, so calling them on the shared NoReward changes it
        /// for every user.
        /// </summary>
        public Rewards Set(ChallengeInfo ci)
        {
            ChallengeInfo = ci;
            return this;
        }

        public Rewards Set(List<Card> cardRewards)
        {
            CardRewards = cardRewards;
            return this;
        }

        public Rewards SetLoserCardRewards(List<Card> cardRewards)
        {
            LoserCardRewards = cardRewards;
            return this;
        }

        public static readonly Rewards NoReward = new Rewards();
    }

    public sealed class GoldReward
    {
        public int MatchReward;
        public int TierMatchReward;
        public int MatchCompletionReward;
        public int IdolsDestroyedReward;
        public int BetReward;

        public GoldReward() { }

        /// <summary>
        /// Copies four reward counts from the scoring result. BetReward keeps its default of zero.
        /// </summary>
        public GoldReward(Scoring.GoldReward g)
        {
            MatchReward = g.MatchReward;
            TierMatchReward = g.TierMatchReward;
            MatchCompletionReward = g.MatchCompletionReward;
            IdolsDestroyedReward = g.IdolsDestroyedReward;
        }
    }

    public sealed class ChallengeInfo
    {
        public readonly TowerLevel Level;
        public readonly bool Completed;
        /// <summary>
        /// TowerEndSetup leaves this null when no gold was paid.
        /// </summary>
        public readonly int? GoldReward;
        public readonly bool IsBorrowingDeck;
        /// <summary>
        /// A count of the cards given, not the cards themselves.
        /// </summary>
        public readonly int CardRewards;
        public ChallengeInfo(TowerLevel level, bool completed, int? goldReward, bool isBorrowingDeck, int cardRewards)
        {
            Level = level;
            Completed = completed;
            GoldReward = goldReward;
            IsBorrowingDeck = isBorrowingDeck;
            CardRewards = cardRewards;
        }
    }
}
