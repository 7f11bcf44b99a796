/*
 * Deletes the sender's stored messages of the given type and returns null. A missing type throws
 * ArgumentException.
 */
using System;
using platform.model.entity.message;
using platform.util;

namespace platform.message.message
{
    public class RemoveMessage : ReceivableMessage
    {
        private MessageEntity.Type? type;


        public override platform.message.Message Handle()
        {
            if (!type.HasValue) throw new ArgumentException("The type argument is missing.");
            MessageEntity.DeleteFor(sender, type.Value);
            return null;
        }
    }
}
