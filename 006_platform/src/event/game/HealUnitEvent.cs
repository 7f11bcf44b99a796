/*
 * Stats event for a heal, logging the card that caused it and the amount healed.
 */
using CallersBane.Gameplay;
using battle;
using com.google.gson;
using Game = battle.Game;
namespace @event.game
{
    public class HealUnitEvent : GameEvent
    {
        public readonly Card sourceCard;
        public readonly int heal;
        public HealUnitEvent(Game game, Card sourceCard, int heal) : base(game)
        {
            this.sourceCard = sourceCard;
            this.heal = heal;
        }

        protected override JsonObject GetStatsData()
        {
            JsonObject jsonData = new JsonObject();
            // Unlike the damage events, there is no null check here, so sourceCard must be set.
            jsonData.AddProperty("sourceCard", CardId(sourceCard));
            jsonData.AddProperty("heal", heal);
            return jsonData;
        }
    }
}
