using System.Collections.Generic;
using platform.model.entity;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Request and reply: the names of the profiles the sender ignores.
    /// </summary>
    public class GetBlockedPersons : ReceivableMessage
    {
        private List<string> blocked;

        public GetBlockedPersons()
        {
        }

        public GetBlockedPersons(Profile profile)
        {
            blocked = FriendService.GetBlockedPersons(profile);
        }

        public override Message Handle()
        {
            return new GetBlockedPersons(sender);
        }
    }
}
