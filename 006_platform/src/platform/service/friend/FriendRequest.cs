namespace platform.service.friend
{
    public class FriendRequest
    {
        /// <summary>
        /// The numbers are explicit so stored values stay stable if the members are reordered.
        /// </summary>
        public enum Status
        {
            PENDING = 0,
            ACCEPTED = 1,
            DECLINED = 2,
            CANCELED = 3
        }

        private string id;
        private string requestingUserId;
        private string targetUserId;
        /// <summary>
        /// Nullable, so a request can exist with no status set.
        /// </summary>
        private Status? status;

        public string GetRequestingUserId()
        {
            return requestingUserId;
        }

        public string GetTargetUserId()
        {
            return targetUserId;
        }
    }
}
