/*
 * Resolves the named profile, removes the friendship through FriendService, then posts each side a
 * fresh GetFriends reply built for that side.
 */
using platform.model.entity;
using platform.service;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Ends a friendship; both sides get their new friend lists.
    /// </summary>
    public class RemoveFriend : FriendMessage
    {
        public RemoveFriend()
        {
        }

        public RemoveFriend(string profileName) : base(profileName)
        {
        }

        public override Message Handle()
        {
            Profile target = Target();
            if (target == null) return Fail("No such user: " + profileName);
            FriendService.RemoveFriend(sender, target);
            // Each GetFriends reads its list when it is built, so these run after the removal and
            // the two lists already leave each other out.
            MessageCenter.Post(new GetFriends(sender), sender);
            MessageCenter.Post(new GetFriends(target), target);
            return Ok();
        }
    }
}
