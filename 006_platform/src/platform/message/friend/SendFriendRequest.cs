using platform.model.entity;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Asks another profile to become the sender's friend. A profile that ignores the sender gets
    /// nothing, while the sender is still answered Ok.
    /// </summary>
    public class SendFriendRequest : FriendMessage
    {
        public SendFriendRequest()
        {
        }

        public SendFriendRequest(string profileName) : base(profileName)
        {
        }

        public override Message Handle()
        {
            if (sender.IsDemo()) return DemoFail();
            Profile target = Target();
            if (target == null) return Fail("No such user: " + profileName);
            if (target.Equals(sender)) return Fail("You can't add yourself as a friend.");
            if (FriendService.HasBlocked(target, sender)) return Ok();
            FriendService.SendFriendRequestUpdate(FriendService.RequestFriend(sender, target));
            return Ok();
        }
    }
}
