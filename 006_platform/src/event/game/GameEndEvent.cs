/*
 * Stats event for the end of a game, logging the winner, the loser and the loser's surrender
 * state.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
namespace @event.game
{
    public class GameEndEvent : GameEvent
    {
        public readonly PlayerStats stats1;
        public readonly PlayerStats stats2;
        public readonly GoldReward whiteGoldReward;
        public readonly GoldReward blackGoldReward;
        /// <summary>
        /// EventProducer passes white's stats as stats1 and black's as stats2. These and the gold
        /// rewards are kept as public fields but are not written by GetStatsData.
        /// </summary>
        public GameEndEvent(Game game, PlayerStats stats1, PlayerStats stats2, GoldReward whiteGoldReward, GoldReward blackGoldReward) : base(game)
        {
            this.stats1 = stats1;
            this.stats2 = stats2;
            this.whiteGoldReward = whiteGoldReward;
            this.blackGoldReward = blackGoldReward;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            // Winner and loser are looked up when GetStatsData runs, not at construction.
            jsonData.AddProperty("winner", game.Winner().profile.Id());
            jsonData.AddProperty("loser", game.Loser().profile.Id());
            jsonData.AddProperty("surrenderState", game.Loser().GetSurrenderState().ToString());
            return jsonData;
        }
    }
}
