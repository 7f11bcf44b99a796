/*
 * Stats event for the active player playing a card, logging the card's cost, the hand size and the
 * player's resources.
 */
using battle;
using CallersBane.Gameplay;
using com.google.gson;
using Game = battle.Game;
using Player = battle.Player;
namespace @event.game
{
    public class CardPlayedEvent : GameEvent
    {
        public readonly Card card;
		public readonly Player player;
        private readonly StatsResources resources;
        /// <summary>
        /// The player is whoever is active at construction, and resources are captured then. Hand
        /// size and card cost are read only when GetStatsData runs.
        /// </summary>
        public CardPlayedEvent(Game game, Card card) : base(game)
        {
            this.card = card;
            player = game.ActivePlayer();
            resources = new StatsResources(player.resourcesAvailable, player.resourcesOutput);
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("profileId", player.profile.Id());
            jsonData.AddProperty("cardId", CardId(card));
            jsonData.AddProperty("cardsOnHand", player.hand.Count);
            // The cost is serialised with the same StatsResources.ToJson helper used for resource
            // amounts.
            jsonData.Add("cardCost", StatsResources.ToJson(card.Cost()));
            jsonData.Add("resources", resources.GetStatsData());
            return jsonData;
        }
    }
}
