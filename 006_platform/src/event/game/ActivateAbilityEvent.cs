/*
 * Stats event for a unit ability being used, recorded against the active player.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
using Player = battle.Player;
namespace @event.game
{
    public class ActivateAbilityEvent : GameEvent
    {
        private readonly Player player;
        private readonly Position position;
        private readonly Unit unit;
        private readonly string name;
        /// <summary>
        /// Player, position and ability name are taken at construction, so the logged column and
        /// row are where the unit stood at activation even if it moves before GetStatsData runs.
        /// The unit must be on a tile.
        /// </summary>
        public ActivateAbilityEvent(Game game, AbilityRule ability) : base(game)
        {
            player = game.ActivePlayer();
            unit = ability.Unit();
            position = unit.Tile().Position;
            name = ability.DisplayName();
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("profileId", player.profile.Id());
            jsonData.AddProperty("cardId", CardId(unit.Card));
            jsonData.AddProperty("col", position.Column);
            jsonData.AddProperty("row", position.Row);
            jsonData.AddProperty("name", name);
            return jsonData;
        }
    }
}
