/*
 * Stats event for a card drawn by a given player, logging the card, the hand size and the player's
 * resources.
 */
using battle;
using CallersBane.Gameplay;
using com.google.gson;
using Game = battle.Game;
using Player = battle.Player;
namespace @event.game
{
    public class CardDrawnEvent : GameEvent
    {
        private readonly StatsResources resources;
		public readonly Player player;
		public readonly Card card;
        public CardDrawnEvent(Game game, Player player, Card card) : base(game)
        {
            this.player = player;
            this.card = card;
            // Resources are captured when the event is built. cardsOnHand, by contrast, reads
            // player.hand.Count when GetStatsData runs, so it shows the hand at serialisation
            // time.
            resources = new StatsResources(player.resourcesAvailable, player.resourcesOutput);
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("profileId", player.profile.Id());
            jsonData.AddProperty("cardId", CardId(card));
            jsonData.AddProperty("cardsOnHand", player.hand.Count);
            jsonData.Add("resources", resources.GetStatsData());
            return jsonData;
        }
    }
}
