/*
 * Stores each profile's bcrypt password hash in the accounts table, keyed by profile id. The
 * system profile's account always uses id 0. IsCorrectPassword checks a plain password against the
 * stored hash. SetPassword and SetSystemPassword replace the hash, and each new hash gets a fresh
 * salt.
 */
using platform.model;

using javax.persistence;
using org.mindrot.jbcrypt;

namespace platform.model.entity.friend
{
    [Entity]
    [Table("accounts")]
    public class FriendEntity : BaseEntity<int?>
    {
        private const int SYSTEM_PROFILE_ID = 0;

        private static Dao<FriendEntity, int?> dao = new Dao<FriendEntity, int?>();

        [Id]
        [Column("profile_id")]
        private int? profileId;
        private string password;

        public static bool IsCorrectPassword(Profile profile, string password)
        {
            // The system profile is looked up under id 0, whatever its own Id() returns.
            var id = profile.IsSystemProfile() ? (int?)SYSTEM_PROFILE_ID : profile.Id();
            var account = dao.FindById(id);
            // A profile with no account row fails the check instead of throwing.
            if (account == null)
                return false;
            return BCrypt.Checkpw(password, account.password);
        }

        public FriendEntity()
        {
            // hibernate needs a default constructor
        }

        /// <summary>
        /// The cast makes a profile with a null id throw here.
        /// </summary>
        public FriendEntity(Profile profile, string password)
            : this((int)profile.Id(), password)
        {
        }

        private FriendEntity(int profileId, string password)
        {
            this.profileId = profileId;
            this.password = BCrypt.Hashpw(password, BCrypt.Gensalt());
        }

        public override int? Id()
        {
            return profileId;
        }

        public FriendEntity Save()
        {
            return dao.Save(this);
        }

        /// <summary>
        /// Returns false without creating an account when none exists; otherwise it saves the new
        /// hash at once.
        /// </summary>
        public static bool SetPassword(Profile profile, string password)
        {
            var friend = dao.FindById(profile.Id());
            if (friend == null)
                return false;
            friend.password = BCrypt.Hashpw(password, BCrypt.Gensalt());
            friend.Save();
            return true;
        }

        public static void SetSystemPassword(string password)
        {
            var friend = dao.FindById(SYSTEM_PROFILE_ID);
            if (friend != null)
                friend.password = BCrypt.Hashpw(password, BCrypt.Gensalt());
            else
                new FriendEntity(SYSTEM_PROFILE_ID, password).Save();
        }
    }
}
