/*
 * Resolves the named profile regardless of case and lifts the sender's ignore of it through
 * FriendService; an unknown name fails.
 */
using platform.model.entity;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Stops ignoring a profile.
    /// </summary>
    public class UnblockPerson : FriendMessage
    {
        public UnblockPerson()
        {
        }

        public UnblockPerson(string profileName) : base(profileName)
        {
        }

        public override Message Handle()
        {
            Profile target = Target();
            if (target == null) return Fail("No such user: " + profileName);
            // The service's outcome isn't checked; the reply is Ok once the name resolves.
            FriendService.UnblockPerson(sender, target);
            return Ok();
        }
    }
}
