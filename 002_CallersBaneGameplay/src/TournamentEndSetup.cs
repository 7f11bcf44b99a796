/*
 * Ends a tournament game. It skips games of type OTHER, records the game under its tournament,
 * match and game numbers, and pays quickmatch gold only when at least two players joined.
 */
using System;


namespace CallersBane.Gameplay
{
    public class TournamentEndSetup : EndSetup
    {
        private readonly long tournamentId;
        private readonly int matchNo;
        private readonly int gameNo;
        private readonly ISetupServices services;

        public TournamentEndSetup(long tournamentId, int matchNo, int gameNo, ISetupServices services = null)
        {
            this.tournamentId = tournamentId;
            this.matchNo = matchNo;
            this.gameNo = gameNo;
            this.services = services ?? NoSetupServices.Instance;
        }

        public long TournamentId { get { return tournamentId; } }
        public int MatchNo { get { return matchNo; } }
        public int GameNo { get { return gameNo; } }

        public override Rewards Handle(Game game, bool sendEffects)
        {
            if (game.Type == Game.GameType.OTHER)
            {
                return Rewards.NoReward;
            }

            // Recording happens before the join check, so a canceled game is still recorded but
            // pays nothing.
            services.RecordTournamentGame(game, tournamentId, matchNo, gameNo);

            if (services.JoinedCount(game) < 2)
            {
                return Rewards.NoReward; // canceled
            }

            return services.GetGoldRewards(game, Game.GameType.MP_QUICKMATCH);
        }
    }
}
