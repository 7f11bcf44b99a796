/*
 * Replies with all avatar types. The list is loaded when the message is constructed, and Handle
 * returns the message itself.
 */
using java.lang;
using platform.model.entity;
using System.Collections.Generic;
using platform.model.entity.avatar;

namespace platform.message.profile
{
    public class AvatarTypes : ProfileMessage
    {
        internal List<AvatarTypeEntity> types = AvatarTypeEntity.All();

        public override Message Handle()
        {
            return this;
        }
    }
}
