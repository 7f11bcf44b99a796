using java.util;
using javax.persistence;

namespace platform.model.entity.profile
{
    /// <summary>
    /// One row per sign-in of a player, written when the client connects for the first time in a
    /// session.
    /// </summary>
    [Entity]
    [Table("login_log")]
    public class LoginLogEntity : BaseEntity<long?>
    {
        private static Dao<LoginLogEntity, long?> dao = new Dao<LoginLogEntity, long?>();

        [Id]
        [GeneratedValue]
        internal long? id;

        [Column("profile_id", nullable = false)]
        private int? profileId;

        [Temporal(TemporalType.TIMESTAMP)]
        private Calendar ts;

        public LoginLogEntity()
        {
        }

        public LoginLogEntity(Profile profile)
        {
            profileId = profile.Id();
            ts = Calendar.GetInstance();
        }

        public override long? Id()
        {
            return id;
        }

        public LoginLogEntity Save()
        {
            return dao.Save(this);
        }
    }
}
