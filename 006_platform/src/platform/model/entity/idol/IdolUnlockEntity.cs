/*
 * Records which idol types each profile has unlocked, one row per profile and type, keyed by both
 * ids through IdolUnlockId. The static constructor registers three named queries with
 * NamedQueries, each taking the profile id as positional parameter 1. They check one unlock, list
 * the unlocked type ids, and delete all of a profile's unlocks. The static methods bind those
 * parameters and run the queries through the entity manager or the dao. Unlock builds a row and
 * saves it at once, and the entity sits in the Lobby cache region.
 */
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using JavaHashCode = System.Int32;
using platform.message;
using platform.model;
using System;
using System.Collections.Generic;

namespace platform.model.entity.idol
{
    [Entity]
    [Table("idol_unlocks")]
    [IdClass(typeof(IdolUnlockEntity.IdolUnlockId))]
    [NamedQuery("IdolUnlockEntity.hasUnlocked", "SELECT 1 FROM IdolUnlockEntity au WHERE au.profileId=? AND au.idolTypeId=?")]
    [NamedQuery("IdolUnlockEntity.getAllUnlocks", "SELECT iu.idolTypeId FROM IdolUnlockEntity iu WHERE iu.profileId=?")]
    [NamedQuery("IdolUnlockEntity.deleteAllUnlocks", "DELETE FROM IdolUnlockEntity iu WHERE iu.profileId=?")]
    [Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
    public class IdolUnlockEntity
        : BaseEntity<IdolUnlockEntity.IdolUnlockId>
    {
        private static Dao<IdolUnlockEntity, IdolUnlockId> dao = new Dao<IdolUnlockEntity, IdolUnlockId>();

        [Id]
        [Column("profile_id")]
        internal int? profileId;

        [Id]
        [Column("idol_type_id")]
        internal short? idolTypeId;

        static IdolUnlockEntity()
        {
            NamedQueries.Register("IdolUnlockEntity.hasUnlocked", (em, p) =>
                {
                    // Yields a 1 for each row matching both ids, so HasUnlocked only needs to know
                    // whether the list is empty.
                    return em.Query<IdolUnlockEntity>()
                        .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["idolTypeId"], p[2]))
                        .Select(r => (object)1);
                });
            NamedQueries.Register("IdolUnlockEntity.getAllUnlocks", (em, p) =>
                {
                    // The type id comes back as a long and is narrowed to short so the result fits
                    // List<short>.
                    return em.Query<IdolUnlockEntity>()
                        .Where(r => Sql.Eq(r["profileId"], p[1]))
                        .Select(r => (object)(short)r.Long("idolTypeId"));
                });
            // An update query returns the result of the delete, not a list of rows.
            NamedQueries.RegisterUpdate("IdolUnlockEntity.deleteAllUnlocks", (em, p) => em.Query<IdolUnlockEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Delete());
        }

        /// <summary>
        /// Parameter 1 is the profile id and parameter 2 is the type id, matching p[1] and p[2] in
        /// the registered lambda.
        /// </summary>
        public static bool HasUnlocked(Profile profile, short? idolTypeId)
        {
            return Dao.EntityManager().CreateNamedQuery("IdolUnlockEntity.hasUnlocked")
                .SetParameter(1, profile.Id())
                .SetParameter(2, idolTypeId)
                .GetResultList().Count != 0;
        }
        public static IdolUnlockEntity Unlock(Profile profile, IdolTypeEntity idolType)
        {
            // The row is written before it is returned, so callers get an unlock that has already
            // been saved.
            var unlock = new IdolUnlockEntity(profile, idolType.Id());
            unlock.Save();
            return unlock;
        }
        public static List<short> GetAllUnlocks(Profile profile)
        {

            return Dao.EntityManager().CreateNamedQuery<short>("IdolUnlockEntity.getAllUnlocks").SetParameter(1, profile.Id()).GetResultList();
        }

        public static void DeleteAllUnlocks(Profile profile)
        {
            dao.ExecuteNamedQuery("IdolUnlockEntity.deleteAllUnlocks",profile.Id());
        }

        public IdolUnlockEntity()
        {
        }

        public IdolUnlockEntity(Profile profile, short? idolTypeId)
        {
            this.profileId = profile.Id();
            this.idolTypeId = idolTypeId;
        }

        /// <summary>
        /// A new key object is built on every call, so keys must be compared with Equals, not by
        /// reference.
        /// </summary>
        public override IdolUnlockId Id()
        {
            return new IdolUnlockId(profileId, idolTypeId);
        }

        public void Save()
        {
            dao.Save(this);
        }
        public class IdolUnlockId
            : IJavaHashCode
        {
            internal int? profileId;
            internal short? idolTypeId;

            public IdolUnlockId()
            {
                // hibernate needs a default constructor
            }
            public IdolUnlockId(int? profileId, short? idolTypeIId)
            {
                this.profileId = profileId;
                this.idolTypeId = idolTypeIId;
            }

            public override bool Equals(object obj)
            {
                if (!(obj is IdolUnlockId))
                    return false;
                var o = (IdolUnlockId)obj;
                // Nullable Equals treats two missing values as equal, so keys with the same nulls
                // match.
                return idolTypeId.Equals(o.idolTypeId) && profileId.Equals(o.profileId);
            }

            public override int GetHashCode()
            {
                return JavaHashCode();
            }
            public JavaHashCode JavaHashCode()
            {
                var prime = 67;
                var result = 7;
                // A missing id adds 0. With part hashes a and b the result is 67*(67*7+a)+b, which
                // is 31423+67a+b, so profile hash 2 and type hash 3 give 31560.
                result = prime * result + (profileId.HasValue ? java.util.JavaHash.HashCode(profileId.Value) : 0);
                result = prime * result + (idolTypeId.HasValue ? java.util.JavaHash.HashCode(idolTypeId.Value) : 0);
                return result;
            }
        }
    }
}
