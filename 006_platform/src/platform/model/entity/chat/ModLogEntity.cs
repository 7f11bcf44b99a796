/*
 * Writes one mod_log row per call to Save, holding a profile id, a command string and a timestamp.
 */
using java.util;
using javax.persistence;
using platform.util;
namespace platform.model.entity.chat
{
    [Entity]
    [Table("mod_log")]
    public class ModLogEntity : BaseEntity<int?>
    {
        [Id]
        [GeneratedValue]
        private int? id;
        [Column("profile_id")]
        private int? profileId;
        private string cmd=null!;
        [Temporal(TemporalType.TIMESTAMP)]
        private Calendar date=null!;
        public ModLogEntity() { }
        public ModLogEntity(Profile profile, string cmd)
        {
            profileId = profile.Id();
            this.cmd = cmd;
            // The timestamp is overwritten with Time.DatabaseNow() instead of the local time a new
            // GregorianCalendar starts with.
            date = new GregorianCalendar();
            date.SetTimeInMillis(Time.DatabaseNow());
        }
        public ModLogEntity Save()
        {
            return dao.Save(this);
        }
        public override int? Id() // [pure]
        {
            return id;
        }
        private static Dao<ModLogEntity, int?> dao = new Dao<ModLogEntity, int?>();
    }
}
