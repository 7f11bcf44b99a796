/*
 * Stats event for damage dealt to a unit, logging the optional source card and tile, the target
 * card and tile, the damage, its type and whether the target was killed.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
namespace @event.game
{
    public class DamageUnitEvent : GameEvent
    {
        public readonly Card sourceCard;
        public readonly Tile sourceTile;
        public readonly Card targetCard;
        public readonly Tile targetTile;
        public readonly int damage;
        public readonly DamageType damageType;
        public readonly bool killed;
        /// <summary>
        /// EventProducer fills sourceTile from the attacker's tile and damage from the capped
        /// value, so the logged amount is the capped one.
        /// </summary>
        public DamageUnitEvent(Game game, Card sourceCard, Tile sourceTile, Card targetCard, Tile targetTile, int damage, DamageType damageType, bool killed) : base(game)
        {
            this.sourceCard = sourceCard;
            this.sourceTile = sourceTile;
            this.targetCard = targetCard;
            this.targetTile = targetTile;
            this.damage = damage;
            this.damageType = damageType;
            this.killed = killed;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            // Only the source side is null-checked. targetCard and targetTile are dereferenced
            // directly and must be set, while a missing source writes JSON nulls.
            jsonData.AddProperty("sourceCard", sourceCard == null ? (long?)null : CardId(sourceCard));
            jsonData.AddProperty("sourceCol", sourceTile == null ? (int?)null : sourceTile.Position.Column);
            jsonData.AddProperty("sourceRow", sourceTile == null ? (int?)null : sourceTile.Position.Row);
            jsonData.AddProperty("targetCard", CardId(targetCard));
            jsonData.AddProperty("targetCol", targetTile.Position.Column);
            jsonData.AddProperty("targetRow", targetTile.Position.Row);
            jsonData.AddProperty("damage", damage);
            // The damage type is logged by its enum name.
            jsonData.AddProperty("damageType", damageType.ToString());
            jsonData.AddProperty("killed", killed);
            return jsonData;
        }
    }
}
