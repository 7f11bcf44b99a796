using System.Collections.Generic;
using javax.persistence;

namespace platform.model.entity.message
{
    /// <summary>
    /// A notice waiting for a profile, such as a deck that was granted or scrolls that sold. It is
    /// sent each time the profile joins the lobby until the client removes it.
    /// </summary>
    [Entity]
    [Table("messages")]
    [NamedQuery("MessageEntity.findFor", "SELECT m FROM MessageEntity m WHERE m.profileId=? ORDER BY m.id")]
    [NamedQuery("MessageEntity.findForType", "SELECT m FROM MessageEntity m WHERE m.profileId=? AND m.type=?")]
    [NamedQuery("MessageEntity.deleteFor", "DELETE FROM MessageEntity m WHERE m.profileId=? AND m.type=?")]
    public class MessageEntity : BaseEntity<long?>
    {
        /// <summary>
        /// Stored by name, so renaming a member breaks the rows that hold it.
        /// </summary>
        public enum Type
        {
            GROWTH_START_DECK,
            ORDER_START_DECK,
            ENERGY_START_DECK,
            DECAY_START_DECK,
            SOLD_MARKET_SCROLLS,
            COLLECT_LAB_REWARD
        }

        private static Dao<MessageEntity, long?> dao = new Dao<MessageEntity, long?>();

        [Id]
        [GeneratedValue]
        internal long? id;

        [Column("profile_id", nullable = false)]
        private int? profileId;

        [Enumerated(EnumType.STRING)]
        private Type type;

        static MessageEntity()
        {
            NamedQueries.Register("MessageEntity.findFor", (em, p) => em.Query<MessageEntity>()
                .Where(r => Sql.Eq(r["profileId"], p[1])).OrderBy("id").GetResultList());
            NamedQueries.Register("MessageEntity.findForType", (em, p) => em.Query<MessageEntity>()
                .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["type"], p[2])).GetResultList());
            NamedQueries.RegisterUpdate("MessageEntity.deleteFor", (em, p) => em.Query<MessageEntity>()
                .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["type"], p[2])).Delete());
        }

        public MessageEntity()
        {
        }

        public MessageEntity(Profile profile, Type type)
        {
            this.profileId = profile.Id();
            this.type = type;
        }

        public override long? Id()
        {
            return id;
        }

        public Type GetType_()
        {
            return type;
        }

        public MessageEntity Save()
        {
            return dao.Save(this);
        }

        public static List<MessageEntity> Find(Profile profile)
        {
            return dao.FindByNamedQuery("MessageEntity.findFor", profile.Id());
        }

        public static bool Has(Profile profile, Type type)
        {
            return dao.FindByNamedQuery("MessageEntity.findForType", profile.Id(), type).Count != 0;
        }

        /// <summary>
        /// Removes every stored message of the type for the profile.
        /// </summary>
        public static void DeleteFor(Profile profile, Type type)
        {
            dao.ExecuteNamedQuery("MessageEntity.deleteFor", profile.Id(), type);
        }
    }
}
