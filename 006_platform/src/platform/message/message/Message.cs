/*
 * Outgoing notice carrying just the type of a stored message entity, which JoinLobby sends for
 * each stored message.
 */
using platform.model.entity.message;

namespace platform.message.message
{
    public class Message : platform.message.Message
    {
        private MessageEntity.Type type;

        /// <param name="type"> type of message</param>
        public Message(MessageEntity.Type type)
        {
            this.type = type;
        }
    }
}
