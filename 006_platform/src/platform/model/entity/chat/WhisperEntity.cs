/*
 * Stores private messages addressed to a profile. FindAllTo loads every row for a recipient and
 * DeleteAllTo removes them all, through the named queries registered in the static constructor.
 * Both take the recipient id as parameter 1. A null sender is stored as profile id 0, which marks
 * a server message.
 */
using System.Collections.Generic;
using java.util;
using javax.persistence;
using platform.util;
namespace platform.model.entity.chat
{
    [Entity]
    [Table("whisper")]
    [NamedQuery("WhisperEntity.findAllTo", "SELECT we FROM WhisperEntity we WHERE we.toProfileId=?")]
    [NamedQuery("WhisperEntity.deleteAllTo", "DELETE FROM WhisperEntity we WHERE we.toProfileId=?")]
    public class WhisperEntity : BaseEntity<long?>
    {
        [Id]
        [GeneratedValue]
        private long? id;
        /// <summary>
        /// If 0 then it is server messages
        /// </summary>
        [Column("from_profile_id")]
        private int? fromProfileId;
        [Column("to_profile_id")]
        private int? toProfileId;
        private string text=null!;
        [Temporal(TemporalType.TIMESTAMP)]
        private Calendar sent=null!;
        private static Dao<WhisperEntity, long?> dao = new Dao<WhisperEntity, long?>();
        static WhisperEntity()
        {
            NamedQueries.Register("WhisperEntity.findAllTo",
                (EntityManager em, QueryParams p) => em.Query<WhisperEntity>()
                .Where(r => Sql.Eq(r["toProfileId"], p[1]))
                .GetResultList());
            NamedQueries.RegisterUpdate("WhisperEntity.deleteAllTo",
                (EntityManager em, QueryParams p) => em.Query<WhisperEntity>()
                .Where(r => Sql.Eq(r["toProfileId"], p[1]))
                .Delete());
        }
        public static List<WhisperEntity> FindAllTo(Profile to) // [pure]
        {
            // Returns every row for the recipient; the query gives no ordering.
            return dao.FindByNamedQuery("WhisperEntity.findAllTo", new object[] { to.Id() });
        }
        public static void DeleteAllTo(Profile to)
        {
            // Deletes by recipient id only, so every row for that profile goes, including any
            // added after a FindAllTo call.
            dao.ExecuteNamedQuery("WhisperEntity.deleteAllTo", new object[] { to.Id() });
        }
        public WhisperEntity() { }
        public WhisperEntity(Profile from, Profile to, string text)
        {
            // This is a server message
            fromProfileId = from == null ? 0 : from.Id();
            // Only from may be null; to is dereferenced directly, so every whisper needs a
            // recipient.
            toProfileId = to.Id();
            this.text = text;
            sent = new GregorianCalendar();
            // The sent time uses database time, as the other chat tables do.
            sent.SetTimeInMillis(Time.DatabaseNow());
        }
        public WhisperEntity Save()
        {
            return dao.Save(this);
        }
        public override long? Id() // [pure]
        {
            return id;
        }
        public int? FromProfileId() // [pure]
        {
            return fromProfileId;
        }
        public int? ToProfileId() // [pure]
        {
            return toProfileId;
        }
        public string Text() // [pure]
        {
            return text;
        }
    }
}
