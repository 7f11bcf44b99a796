/*
 * Wraps a gameplay-core update as a platform message named after that update.
 */
using CallersBane.Gameplay;
using platform.message;
using Message = platform.message.Message;

namespace battle.update
{
    public sealed class GameplayUpdate : Message
    {
        /// <summary>
        /// Marked NonSerialized, so serializers that honor the attribute skip it.
        /// </summary>
        [System.NonSerialized]
        public readonly CallersBane.Gameplay.Update update;

        public GameplayUpdate(CallersBane.Gameplay.Update update)
        {
            this.update = update;
        }

        protected override string MsgName()
        {
            return update.MessageName;
        }
    }
}
