/*
 * Stats event for the start of a turn, logging the active player's profile and available
 * resources.
 */
using battle;
using CallersBane.Gameplay;
using com.google.gson;
using Game = battle.Game;
using Player = battle.Player;
namespace @event.game
{
    public class BeginTurnEvent : GameEvent
    {
        private readonly Resources availableResources;
		public readonly Player player;
        public BeginTurnEvent(Game game) : base(game)
        {
            player = game.ActivePlayer();
            // The Resources object is built here from resourcesAvailable when the event is created
            // and is not read from the player again later.
            availableResources = new Resources(player.resourcesAvailable);
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("profileId", player.profile.Id());
            jsonData.Add("availableResources", StatsResources.ToJson(availableResources));
            return jsonData;
        }
    }
}
