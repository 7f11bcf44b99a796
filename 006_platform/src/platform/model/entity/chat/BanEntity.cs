/*
 * Records timed chat bans per profile and room, keyed by both through BanId. Ban stores a row
 * whose expiry is the database clock plus the given duration, and Find, IsExpired and MsLeft read
 * it back against the same clock. Unban deletes a single profile-room row by named query.
 * DeleteExpired removes every row past its expiry. Expired rows stay in the table until it runs,
 * so a ban returned by Find may already be expired.
 */
using System;
using System.Collections.Generic;
using java.util;
using javax.persistence;
using platform.util;
namespace platform.model.entity.chat
{
    [Entity]
    [Table("bans")]
    [NamedQuery("BanEntity.delete", "DELETE FROM BanEntity be WHERE be.profileId=? AND be.room=?")]
    [NamedQuery("BanEntity.deleteExpired", "DELETE FROM BanEntity be WHERE NOW() > be.expires")]
    [IdClass(typeof(BanId))]
    public class BanEntity : BaseEntity<BanId>
    {
        private static Dao<BanEntity, BanId> dao = new Dao<BanEntity, BanId>();
        [Id]
        [Column("profile_id")]
        private int? profileId;
        [Id]
        private string room=null!;
        /// <summary>
        /// This is an absolute end time, computed at creation from Time.DatabaseNow() rather than
        /// from the local clock.
        /// </summary>
        [Temporal(TemporalType.TIMESTAMP)]
        private Date expires=null!;
        static BanEntity()
        {
            NamedQueries.RegisterUpdate("BanEntity.delete",
                (EntityManager em, QueryParams p) => em.Query<BanEntity>()
                .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["room"], p[2]))
                .Delete());
            // The clock is read inside the registered function, so each run compares against the
            // time of that run rather than the time of registration. Rows where now is strictly
            // after expires are deleted.
            NamedQueries.RegisterUpdate("BanEntity.deleteExpired",
                (EntityManager em, QueryParams p) => {
                    long now = Time.DatabaseNow();
                    return em.Query<BanEntity>()
                    .Where(r => Sql.Gt(now, r["expires"]))
                    .Delete();
                });
        }
        public static List<BanEntity> All() // [pure]
        {
            return dao.FindAll();
        }
        public static BanEntity? Find(Profile profile, string room) // [pure]
        {
            // Looks up by the composite key, so a ban for another room on the same profile is not
            // returned.
            return dao.FindById(new BanId(profile.Id(), room));
        }
        private BanEntity() { }
        private BanEntity(Profile p, string room, long durationMs)
        {
            profileId = p.Id();
            this.room = room;
            expires = new Date(Time.DatabaseNow() + durationMs);
        }
        public override BanId Id() // [pure]
        {
            return new BanId(profileId, room);
        }
        public bool IsExpired() // [pure]
        {
            // The comparison is strictly greater, so at the exact expiry instant the ban still
            // counts as active.
            return Time.DatabaseNow() > expires.GetTime();
        }
        public void Delete()
        {
            dao.Delete(this);
        }
        private void Save()
        {
            dao.Save(this);
        }
        /// <summary>
        /// Returns milliseconds the ban still lasts
        /// </summary>
        public long MsLeft() // [pure]
        {
            // Goes negative once expired; for example, an expiry of 10,000 and a now of 12,500
            // give -2,500.
            return expires.GetTime() - Time.DatabaseNow();
        }
        public static void Ban(Profile p, string room, long durationMs)
        {
            // The constructor and Save are private, so this method is the only way to create a ban
            // row.
            new BanEntity(p, room, durationMs).Save();
        }
        public static void Unban(Profile p, string room)
        {
            // Parameter 1 is the profile id and 2 the room, matching p[1] and p[2] in the
            // registered delete.
            Dao.EntityManager().CreateNamedQuery("BanEntity.delete")
                .SetParameter(1, p.Id())
                .SetParameter(2, room)
                .ExecuteUpdate()
            ;
        }
        public static void DeleteExpired()
        {
            dao.ExecuteNamedQuery("BanEntity.deleteExpired", System.Array.Empty<object>());
        }
    }
    [Embeddable]
        public class BanId : IJavaHashCode
    {
        internal int? profileId;
        internal string room=null!;
        public BanId() { }
        public BanId(int? profileId, string room)
        {
            this.profileId = profileId;
            this.room = room;
        }
        public int? ProfileId() // [pure]
        {
            return profileId;
        }
        public string Room()
        {
            return room;
        }
        public override bool Equals(object? obj) // [pure]
        {
            if (!(obj is BanId)) return false;
            BanId id = (BanId)obj;
            return profileId.Equals(id.profileId) && room.Equals(id.room);
        }
        public override int GetHashCode() // [pure]
        {
            return JavaHashCode();
        }
        public int JavaHashCode() // [pure]
        {
            int hash = 7;
            // Seeds with 7 and multiplies by 83 per part. With part hashes a and b the result is
            // 48223 + 83a + b, wrapping on overflow.
            hash = 83 * hash + JavaHash.HashCode(profileId.Value);
            hash = 83 * hash + JavaHash.HashCode(room);
            return hash;
        }
    }
}
