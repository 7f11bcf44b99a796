/*
 * Stats event for a unit moving, logging its card and the column and row it moved from and to.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
namespace @event.game
{
    public class MoveUnitEvent : GameEvent
    {
        private readonly Unit unit;
        private readonly Position from;
        private readonly Position to;
        /// <summary>
        /// The destination is the unit's current tile, so the event must be built after the move.
        /// The origin has to be passed in as a tile.
        /// </summary>
        public MoveUnitEvent(Game game, Tile from, Unit unit) : base(game)
        {
            this.unit = unit;
            this.from = from.Position;
            this.to = unit.Tile().Position;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("cardId", CardId(unit.Card));
            jsonData.AddProperty("fromCol", from.Column);
            jsonData.AddProperty("fromRow", from.Row);
            jsonData.AddProperty("toCol", to.Column);
            jsonData.AddProperty("toRow", to.Row);
            return jsonData;
        }
    }
}
