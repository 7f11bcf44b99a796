using platform.model.entity;

namespace platform.message.friend
{
    /// <summary>
    /// Base for the friend and ignore actions that name another profile.
    /// </summary>
    public abstract class FriendMessage : ReceivableMessage
    {
        public string profileName;

        protected FriendMessage()
        {
        }

        protected FriendMessage(string profileName)
        {
            this.profileName = profileName;
        }

        /// <summary>
        /// The named profile, matched regardless of case, or null.
        /// </summary>
        protected Profile Target()
        {
            return profileName == null ? null : Profile.FindByNameIgnoreCase(profileName);
        }
    }
}
