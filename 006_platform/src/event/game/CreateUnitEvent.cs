/*
 * Stats event for a unit put on the board, attributed to the active player, logging its card,
 * token flag and tile.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
using Player = battle.Player;
namespace @event.game
{
    public class CreateUnitEvent : GameEvent
    {
        public readonly Player player;
        public readonly Unit unit;
        public readonly Position position;

        public CreateUnitEvent(Game game, Unit unit) : base(game)
        {
            this.unit = unit;
            player = game.ActivePlayer();
            // The position is read when the event is built, so the unit must already be on a tile,
            // and later moves don't change the logged column and row.
            position = unit.Tile().Position;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("profileId", player.profile.Id());
            jsonData.AddProperty("cardId", CardId(unit.Card));
            jsonData.AddProperty("isToken", unit.IsToken());
            jsonData.AddProperty("col", position.Column);
            jsonData.AddProperty("row", position.Row);
            return jsonData;
        }
    }
}
