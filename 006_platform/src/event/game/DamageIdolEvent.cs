/*
 * Stats event for damage dealt to an idol, logging the optional source card and tile, the idol's
 * position index, the damage and whether the idol was killed.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
namespace @event.game
{
    public class DamageIdolEvent : GameEvent
    {
        public readonly Card sourceCard;
        public readonly Tile sourceTile;
        public readonly int damage;
        public readonly int position;
        public readonly bool killed;
        public DamageIdolEvent(Game game, Card sourceCard, Tile sourceTile, int position, int damage, bool killed) : base(game)
        {
            this.sourceCard = sourceCard;
            this.sourceTile = sourceTile;
            this.position = position;
            this.damage = damage;
            this.killed = killed;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            // Source card and tile may be null. Casting to a nullable type writes a JSON null for
            // them, so with no source tile both sourceCol and sourceRow come out null.
            jsonData.AddProperty("sourceCard", sourceCard == null ? (long?)null : CardId(sourceCard));
            jsonData.AddProperty("sourceCol", sourceTile == null ? (int?)null : sourceTile.Position.Column);
            jsonData.AddProperty("sourceRow", sourceTile == null ? (int?)null : sourceTile.Position.Row);
            jsonData.AddProperty("position", position);
            jsonData.AddProperty("damage", damage);
            jsonData.AddProperty("killed", killed);
            return jsonData;
        }
    }
}
