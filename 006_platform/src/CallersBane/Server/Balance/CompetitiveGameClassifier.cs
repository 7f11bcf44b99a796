using battle;

namespace CallersBane.Server.Balance
{
    /// <summary>
    /// Classifies authenticated multiplayer outcomes for long-term account balance.
    /// </summary>
    public static class CompetitiveGameClassifier
    {
        /// <summary>
        /// Whether an ending may be balance-relevant: a multiplayer game with no robot playing.
        /// </summary>
        public static bool MayBeCompetitive(Game.GameType type, bool robotPlayed)
        {
            // A cheap pre-check only. Classify makes the final decision and also rejects games
            // with no turn played.
            return !robotPlayed
                && (type == Game.GameType.MP_RANKED || type == Game.GameType.MP_UNRANKED);
        }

        /// <summary>
        /// Assigns the exact competition class. An unranked game played in a tournament counts as a
        /// tournament game; a ranked game counts as ranked.
        /// </summary>
        public static CompetitiveGameKind? Classify(Game.GameType type, bool robotPlayed, int turn, bool tournamentGame)
        {
            // A game that ended before any turn is never competitive.
            if (robotPlayed || turn <= 0)
            {
                return null;
            }
            // Checked before the ranked test, so an unranked tournament game counts as a
            // tournament game; a ranked game counts as ranked, tournament or not.
            if (tournamentGame && type == Game.GameType.MP_UNRANKED)
            {
                return CompetitiveGameKind.TOURNAMENT;
            }
            return type == Game.GameType.MP_RANKED ? CompetitiveGameKind.RANKED : (CompetitiveGameKind?)null;
        }
    }
}
