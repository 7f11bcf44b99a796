using platform.model.entity;

namespace platform.message.friend
{
    /// <summary>
    /// A profile as a friend list shows it: who it is and where it is online, if anywhere.
    /// </summary>
    public class Person
    {
        public readonly Profile profile;
        [SkipInMessage]
        public readonly ServerProfile serverProfile;
        /// <summary>
        /// Null while the profile is offline.
        /// </summary>
        public readonly ServerProfile.OnlineState? onlineState;

        public Person(Profile profile, ServerProfile serverProfile)
        {
            this.profile = profile;
            this.serverProfile = serverProfile;
            this.onlineState = serverProfile?.GetOnlineState();
        }

        public bool IsOnline()
        {
            return onlineState != null;
        }

        /// <summary>
        /// The online state's name, such as "LOBBY", or "OFFLINE".
        /// </summary>
        public string GetLocation()
        {
            return onlineState != null ? onlineState.Value.ToString() : "OFFLINE";
        }
    }
}
