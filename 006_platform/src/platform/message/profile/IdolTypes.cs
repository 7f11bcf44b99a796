/*
 * Replies with all idol types. The list is loaded when the message is constructed, and Handle
 * returns the message itself.
 */
using java.lang;
using System.Collections.Generic;
using platform.model.entity;
using platform.model.entity.idol;

namespace platform.message.profile
{
    public class IdolTypes : ProfileMessage
    {
        private readonly List<IdolTypeEntity> types = IdolTypeEntity.All();

        public override Message Handle()
        {
            return this;
        }
    }
}
