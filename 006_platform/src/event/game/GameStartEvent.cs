/*
 * Stats event for the start of a game, logging both players' profiles, the game type, deck ids,
 * card lists and ratings.
 */
using battle;
using CallersBane.Gameplay;
using com.google.gson;
using java.lang;
using platform.model.entity;
using Game = battle.Game;
namespace @event.game
{
    public class GameStartEvent : GameEvent
    {
        private readonly long whiteRating;
        private readonly long blackRating;
        /// <summary>
        /// Ratings are read from the players' profile data when the event is built, so the log
        /// keeps those values even if they change before GetStatsData runs. The other fields are
        /// read at serialisation time.
        /// </summary>
        public GameStartEvent(Game game) : base(game)
        {
            whiteRating = ProfileData.FindOrCreate(game.WhitePlayer().profile).rating;
            blackRating = ProfileData.FindOrCreate(game.BlackPlayer().profile).rating;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("white", game.WhitePlayer().profile.Id());
            jsonData.AddProperty("black", game.BlackPlayer().profile.Id());
            jsonData.AddProperty("gameType", game.type.ToString());
            jsonData.AddProperty("whiteDeckId", game.WhitePlayer().deck.Id());
            jsonData.AddProperty("blackDeckId", game.BlackPlayer().deck.Id());
            jsonData.AddProperty("whiteRating", whiteRating);
            jsonData.AddProperty("blackRating", blackRating);
            // Each deck's card id list is written as a single string produced by JString.ValueOf.
            jsonData.AddProperty("whiteDeck", JString.ValueOf(game.WhitePlayer().deck.GetCardIds()));
            jsonData.AddProperty("blackDeck", JString.ValueOf(game.BlackPlayer().deck.GetCardIds()));
            return jsonData;
        }
    }
}
