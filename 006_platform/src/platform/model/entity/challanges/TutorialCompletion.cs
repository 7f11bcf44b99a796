/*
 * Tracks which tower levels each profile has unlocked or completed, one row per profile and level
 * pair. Every named query is declared in JPQL and also registered as a builder lambda. The two
 * count queries count only rows whose level has type TRIAL or TUTORIAL. Static helpers run queries
 * by name with 1-based positional parameters. TowerUnlockId forms the composite key from the same
 * two fields.
 */
using System;
using System.Collections.Generic;
using java.util;
using javax.persistence;
using org.hibernate.annotations;

namespace platform.model.entity.challanges
{
    [Entity]
    [Table("tower_unlocks")]
    [IdClass(typeof (TowerUnlockId))]
    [NamedQuery("TowerUnlockEntity.unlocked", "SELECT t FROM TowerUnlockEntity t WHERE t.profileId = ?")]
    [NamedQuery("TowerUnlockEntity.isCompleted", "SELECT t FROM TowerUnlockEntity t WHERE t.profileId = ?1 AND t.levelId = ?2")]
    [NamedQuery("TowerUnlockEntity.countCompletedTrials", "SELECT COUNT(t) FROM TowerUnlockEntity t, TowerLevelEntity te WHERE t.profileId = ?1 AND t.levelId = te.id AND te.type='TRIAL'")]
    [NamedQuery("TowerUnlockEntity.countCompletedTutorials", "SELECT COUNT(t) FROM TowerUnlockEntity t, TowerLevelEntity te WHERE t.profileId = ?1 AND t.levelId = te.id AND te.type='TUTORIAL'")]
    [NamedQuery("TowerUnlockEntity.deleteLevel", "DELETE FROM TowerUnlockEntity t WHERE t.levelId = ?")]
    public class TowerUnlockEntity : BaseEntity<TowerUnlockId>
    {
        private static Dao<TowerUnlockEntity, TowerUnlockId> dao = new Dao<TowerUnlockEntity, TowerUnlockId>();

        [Id]
        [Column("profile_id")]
        private int? profileId;

        [Id]
        [Column("level_id")]
        private int? levelId;

        static TowerUnlockEntity()
        {
            NamedQueries.Register("TowerUnlockEntity.unlocked", (em, p) => em.Query<TowerUnlockEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).GetResultList());
            NamedQueries.Register("TowerUnlockEntity.isCompleted", (em, p) => em.Query<TowerUnlockEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["levelId"], p[2])).GetResultList());
            NamedQueries.Register("TowerUnlockEntity.countCompletedTrials", (em, p) => new[] {CountCompletedOfType(em, p[1], "TRIAL")});
            NamedQueries.Register("TowerUnlockEntity.countCompletedTutorials", (em, p) => new[] {CountCompletedOfType(em, p[1], "TUTORIAL")});
            NamedQueries.RegisterUpdate("TowerUnlockEntity.deleteLevel", (em, p) => em.Query<TowerUnlockEntity>().Where(r => Sql.Eq(r["levelId"], p[1])).Delete());
        }

        /// <summary>
        /// Loads the ids of every level of the given type into a set, then counts this profile's
        /// rows whose level id is in it. Example: trial levels {3, 7} and unlocks 3, 5, 7 give 2.
        /// Rows with a null level id are skipped.
        /// </summary>
        static long CountCompletedOfType(EntityManager em, object profileId, string type)
        {
            var levels = new HashSet<long>(em.Query<TowerLevelEntity>().Where(r => Sql.Eq(r["type"], type)).Select(r => r.Long("id")));
            return em.Query<TowerUnlockEntity>().Where(r => Sql.Eq(r["profileId"], profileId) && r["levelId"] != null && levels.Contains(r.Long("levelId"))).Count();
        }


        public static List<TowerUnlockEntity> FindUnlocked(Profile profile)
        {
            return dao.FindByNamedQuery("TowerUnlockEntity.unlocked", profile.Id());
        }

        public static bool IsCompleted(Profile profile, int? levelId)
        {
            // True when at least one row exists for this profile and level pair.
            return dao.FindByNamedQuery("TowerUnlockEntity.isCompleted", profile.Id(), levelId).Count > 0;
        }

        public static int CountCompletedTrials(Profile profile)
        {
            // The long count is cast to int for callers.
            return (int)Dao.EntityManager().CreateNamedQuery<long>("TowerUnlockEntity.countCompletedTrials").SetParameter(1, profile.Id()).GetSingleResult();
        }

        public static int CountCompletedTutorials(Profile profile)
        {
            return (int)Dao.EntityManager().CreateNamedQuery<long>("TowerUnlockEntity.countCompletedTutorials").SetParameter(1, profile.Id()).GetSingleResult();
        }

        public static void DeleteLevel(int? levelId) {
            // Removes the level's rows for every profile, not just one.
            dao.ExecuteNamedQuery("TowerUnlockEntity.deleteLevel", levelId);
        }

        public TowerUnlockEntity()
        {
        }

        public TowerUnlockEntity(Profile profile, int levelId)
        {
            // The profile's id is read once here; the entity keeps no reference to the profile.
            this.profileId = profile.Id();
            this.levelId = levelId;
        }

        public override TowerUnlockId Id()
        {
            return new TowerUnlockId(profileId, levelId);
        }

        public int? LevelId()
        {
            return levelId;
        }

        public void Save()
        {
            dao.Save(this);
        }

        /// <summary>
        /// Changing the level id also changes the key that Id() returns.
        /// </summary>
        public void SetLevelId(int levelId)
        {
            this.levelId = levelId;
        }
    }

    [Embeddable]
    public class TowerUnlockId : IJavaHashCode
    {
        private int? profileId;
        private int? levelId;

        public TowerUnlockId()
        {
        }

        public TowerUnlockId(int? profileId, int? levelId)
        {
            this.profileId = profileId;
            this.levelId = levelId;
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is TowerUnlockId))
                return false;
            var other = (TowerUnlockId) obj;
            // Both parts must match; two null values compare equal.
            return profileId.Equals(other.profileId) && levelId.Equals(other.levelId);
        }

        public override int GetHashCode()
        {
            return JavaHashCode();
        }

        public int JavaHashCode()
        {
            // Unlike Equals, this reads .Value, so hashing a key with a null profile or level id
            // throws. The result is 83 × (83 × 7 + hash(profile)) + hash(level).
            var hashCode = 7;
            hashCode = 83*hashCode + JavaHash.HashCode(profileId.Value);
            hashCode = 83*hashCode + JavaHash.HashCode(levelId.Value);
            return hashCode;
        }
    }
}
