using platform.model.entity;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Ignores a profile: its chat, challenges and trade requests no longer reach the sender.
    /// Moderators can't be ignored.
    /// </summary>
    public class BlockPerson : FriendMessage
    {
        public BlockPerson()
        {
        }

        public BlockPerson(string profileName) : base(profileName)
        {
        }

        public override Message Handle()
        {
            Profile target = Target();
            if (target == null) return Fail("No such user: " + profileName);
            if (target.Equals(sender)) return Fail("You can't ignore yourself.");
            if (target.adminRole.IsAtLeast(Profile.AdminRole.Moderator)) return Fail("You can't ignore moderators.");
            FriendService.BlockPerson(sender, target);
            return Ok();
        }
    }
}
