/*
 * Base for the game stats events. At construction it stamps each event with a process-wide
 * increasing id and the game's current message id, and ToStatsLog wraps the subclass's
 * GetStatsData in a shared envelope.
 */
using battle;
using com.google.gson;
using CallersBane.Gameplay;
using System;
using System.Globalization;
using System.Threading;
using Game = battle.Game;
namespace @event.game
{
    public class GameEvent : Event
    {
        public readonly Game game;

        /// <summary>
        /// Interlocked keeps ids unique across threads. The first event gets 1 because the counter
        /// starts at 0.
        /// </summary>
        private readonly long eventId = Interlocked.Increment(ref s_eventId);
        private readonly int messageId;
        public GameEvent(Game game)
        {
            this.game = game;
            this.messageId = game.MessageId();
        }

        private string GetTime()
        {
            // Converts Java epoch milliseconds to local time. The time recorded is when the event
            // is serialised, not when it was created.
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(java.lang.JavaSystem.CurrentTimeMillis()).ToLocalTime();
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        
        public JsonObject ToStatsLog()
        {
            // The result is an object with one key, event, holding id, gameId, type, time,
            // messageId and data. Type is the runtime class name, for example DamageUnitEvent.
            JsonObject jsonData = new JsonObject();
            jsonData.AddProperty("id", eventId);
            jsonData.AddProperty("gameId", game.GameId());
            jsonData.AddProperty("type", GetType().Name);
            jsonData.AddProperty("time", GetTime());
            jsonData.AddProperty("messageId", messageId);
            jsonData.Add("data", GetStatsData());
            JsonObject timeEntryData = new JsonObject();
            timeEntryData.Add("event", jsonData);
            return timeEntryData;
        }

        protected virtual JsonObject GetStatsData()
        {
            return new JsonObject();
        }

        static long s_eventId = 0;

        internal static long CardId(Card card) => card.WireId;
    }
}
