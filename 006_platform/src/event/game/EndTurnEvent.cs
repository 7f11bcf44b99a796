/*
 * Stats event for the end of the active player's turn, logging the time passed as supplied by the
 * caller and the player's resources.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
using Player = battle.Player;
namespace @event.game
{
    public class EndTurnEvent : GameEvent
    {
        private readonly StatsResources resources;
        public readonly Player player;
        public readonly long timePassed;

        public EndTurnEvent(Game game, long timePassed) : base(game)
        {
            player = game.ActivePlayer();
            this.timePassed = timePassed;
            // Player and resources are taken when the event is built, so a later change of active
            // player doesn't affect what is logged.
            resources = new StatsResources(player.resourcesAvailable, player.resourcesOutput);
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("profileId", player.profile.Id());
            jsonData.AddProperty("timePassed", timePassed);
            jsonData.Add("resources", resources.GetStatsData());
            return jsonData;
        }
    }
}
