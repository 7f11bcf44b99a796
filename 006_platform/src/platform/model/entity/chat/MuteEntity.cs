/*
 * Records timed chat mutes keyed by profile id alone, so a profile has at most one mute row. Mute
 * stores an expiry of database time plus the duration, together with a restricted flag. Find,
 * IsExpired and MsLeft read the row back against the same clock. Unmute deletes the profile's row
 * by named query, and DeleteExpired clears every row past its expiry; until then expired rows
 * remain in the table.
 */
using System;
using System.Collections.Generic;
using java.util;
using javax.persistence;
using platform.util;
namespace platform.model.entity.chat
{
    [Entity]
    [Table("mutes")]
    [NamedQuery("MuteEntity.delete", "DELETE FROM MuteEntity me WHERE me.profileId=?")]
    [NamedQuery("MuteEntity.deleteExpired", "DELETE FROM MuteEntity me WHERE NOW() > me.expires")]
    public class MuteEntity : BaseEntity<int?>
    {
        private static Dao<MuteEntity, int?> dao = new Dao<MuteEntity, int?>();
        [Id]
        [Column("profile_id")]
        private int? profileId;
        [Temporal(TemporalType.TIMESTAMP)]
        private Date expires=null!;
        /// <summary>
        /// If true then the user is not allowed to do anything
        /// </summary>
        [Column("restricted")]
        private bool isRestricted;
        static MuteEntity()
        {
            NamedQueries.RegisterUpdate("MuteEntity.delete",
                (EntityManager em, QueryParams p) => em.Query<MuteEntity>()
                .Where(r => Sql.Eq(r["profileId"], p[1]))
                .Delete());
            // The clock is read when the delete runs, not at registration; rows where now is
            // strictly after expires are removed.
            NamedQueries.RegisterUpdate("MuteEntity.deleteExpired",
                (EntityManager em, QueryParams p) => {
                    long now = Time.DatabaseNow();
                    return em.Query<MuteEntity>()
                    .Where(r => Sql.Gt(now, r["expires"]))
                    .Delete();
                });
        }
        public static List<MuteEntity> All() // [pure]
        {
            return dao.FindAll();
        }
        public static MuteEntity? Find(Profile profile) // [pure]
        {
            return dao.FindById(profile.Id());
        }
        private MuteEntity()
        {
        }
        private MuteEntity(Profile p, long durationMs, bool restrict)
        {
            profileId = p.Id();
            // The expiry is absolute: a 60,000 ms mute created at database time 1,000,000 expires
            // at 1,060,000.
            expires = new Date(Time.DatabaseNow() + durationMs);
            isRestricted = restrict;
        }
        public override int? Id() // [pure]
        {
            return profileId;
        }
        /// <summary>
        /// Returns milliseconds the mute still lasts
        /// </summary>
        public long MsLeft() // [pure]
        {
            // Negative after expiry; at exactly the expiry instant it is 0, and IsExpired still
            // returns false.
            return expires.GetTime() - Time.DatabaseNow();
        }
        public bool IsExpired() // [pure]
        {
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
        public static void Mute(Profile p, long durationMs, bool restrict)
        {
            // The constructor and Save are private, so mutes are created only through this method.
            new MuteEntity(p, durationMs, restrict).Save();
        }
        public static void Unmute(Profile p)
        {
            Dao.EntityManager().CreateNamedQuery("MuteEntity.delete")
                .SetParameter(1, p.Id())
                .ExecuteUpdate()
            ;
        }
        public static void DeleteExpired()
        {
            dao.ExecuteNamedQuery("MuteEntity.deleteExpired", System.Array.Empty<object>());
        }
        /// <summary>
        /// If true then the muted user won't be able to do anything
        /// </summary>
        public bool IsRestricted() // [pure]
        {
            return isRestricted;
        }
    }
}
