/*
 * Records which achievement types each profile has unlocked, as one row per pair of profile and
 * achievement type, with a composite key class. The static constructor registers C#
 * implementations of the four named queries under the same names as the JPQL attributes. The
 * static methods run those queries through the entity manager or the Dao. The timestamp column is
 * excluded from inserts and is used to list unlocks newest first.
 */
using System;
using System.Collections.Generic;
using org.hibernate.annotations;
using javax.persistence;

namespace platform.model.entity.achievement
{
  [IdClass(typeof(AchievementUnlockId))]
  [NamedQuery("AchievementUnlockEntity.hasUnlocked", "SELECT 1 FROM AchievementUnlockEntity au WHERE au.profileId=? AND au.achievementTypeId=?")]
  [NamedQuery("AchievementUnlockEntity.getAllUnlocks", "SELECT au.achievementTypeId FROM AchievementUnlockEntity au WHERE au.profileId=? ORDER BY timestamp DESC")]
  [NamedQuery("AchievementUnlockEntity.deleteAllUnlocks", "DELETE FROM AchievementUnlockEntity au WHERE au.profileId=?")]
  [NamedQuery("AchievementUnlockEntity.countUnlocked", "SELECT count(*) FROM AchievementUnlockEntity aue, AchievementTypeEntity ate WHERE aue.profileId=? AND ate.id=aue.achievementTypeId AND ate.group=?")]
  [Entity]
  [Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
  [Table("achievement_unlocks")]
  public class AchievementUnlockEntity : BaseEntity<int?>
  {
    private static Dao<AchievementUnlockEntity, int?> dao;

    [Id]
    [Column("profile_id")]
    internal int? profileId;
    [Id]
    [Column("achievement_type_id")]
    internal short? achievementTypeId;
    [Column(insertable = false)]
    internal long timestamp;

    /// <summary>
    /// Composite key of profile and achievement type, compared by both fields.
    /// </summary>
    public class AchievementUnlockId : java.util.IJavaHashCode
    {
      internal int? profileId;
      internal short? achievementTypeId;

      public override bool Equals(Object obj)
      {
        if (!(obj is AchievementUnlockId))
        {
          return false;
        }
        AchievementUnlockId other = (AchievementUnlockId) obj;
        return achievementTypeId.Equals(other.achievementTypeId) && profileId.Equals(other.profileId);
      }

      /// <summary>
      /// Hash and equality both use the same two fields, so equal keys hash alike.
      /// </summary>
      public override int GetHashCode()
      {
        return JavaHashCode();
      }

      /// <summary>
      /// Computes 67 * (67 * 7 + h(profileId)) + h(achievementTypeId), using 0 for a null part.
      /// </summary>
      public int JavaHashCode()
      {
        int hash = 7;
        hash = 67 * hash + (profileId != null ? java.util.JavaHash.HashCode(profileId.Value) : 0);
        hash = 67 * hash + (achievementTypeId != null ? java.util.JavaHash.HashCode(achievementTypeId.Value) : 0);
        return hash;
      }
    }

    static AchievementUnlockEntity()
    {
      dao = new Dao<AchievementUnlockEntity, int?>();

      // Yields a 1 for each matching row, so a non-empty result means unlocked.
      NamedQueries.Register("AchievementUnlockEntity.hasUnlocked", delegate (EntityManager em, QueryParams p) {
        return em.Query<AchievementUnlockEntity>()
          .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["achievementTypeId"], p[2]))
          .Select<object>(r => 1);
      });

      NamedQueries.Register("AchievementUnlockEntity.getAllUnlocks", delegate (EntityManager em, QueryParams p) {
        return em.Query<AchievementUnlockEntity>()
          .Where(r => Sql.Eq(r["profileId"], p[1]))
          .OrderByDesc("timestamp")
          .Select<object>(r => (short) r.Long("achievementTypeId"));
      });

      NamedQueries.RegisterUpdate("AchievementUnlockEntity.deleteAllUnlocks", delegate (EntityManager em, QueryParams p) {
        return em.Query<AchievementUnlockEntity>()
          .Where(r => Sql.Eq(r["profileId"], p[1]))
          .Delete();
      });

      NamedQueries.Register("AchievementUnlockEntity.countUnlocked", delegate (EntityManager em, QueryParams p) {
        // First collects the ids of every achievement type in group p[2]. It then counts the
        // profile's unlocks whose type id is in that set, returned as a one-element result.
        HashSet<long> typesOfGroup = new HashSet<long>(em.Query<AchievementTypeEntity>()
          .Where(r => Sql.Eq(r["group"], p[2]))
          .Select<long>(r => r.Long("id")));

        return new Object[] { em.Query<AchievementUnlockEntity>()
          .Where(r => Sql.Eq(r["profileId"], p[1]) && r["achievementTypeId"] != null && typesOfGroup.Contains(r.Long("achievementTypeId")))
          .Count()
        };
      });
    }

    public static Boolean HasUnlocked(Profile profile, AchievementTypeEntity achievementType)
    {
      return Dao.EntityManager()
        .CreateNamedQuery("AchievementUnlockEntity.hasUnlocked")
        .SetParameter(1, profile.Id())
        .SetParameter(2, achievementType.Id())
        .GetResultList().Count != 0;
    }

    /// <summary>
    /// Saves a new row without checking HasUnlocked first.
    /// </summary>
    public static AchievementUnlockEntity Unlock(Profile profile, AchievementTypeEntity achievementType)
    {
      AchievementUnlockEntity aUnlockEntity = new AchievementUnlockEntity(profile, achievementType.Id());
      aUnlockEntity.Save();
      return aUnlockEntity;
    }

    public static List<short> GetAllUnlocks(Profile profile)
    {
      return Dao.EntityManager()
        .CreateNamedQuery<short>("AchievementUnlockEntity.getAllUnlocks")
        .SetParameter(1, profile.Id())
        .GetResultList();
    }

    public static void DeleteAllUnlocks(Profile profile)
    {
      dao.ExecuteNamedQuery("AchievementUnlockEntity.deleteAllUnlocks", profile.Id());
    }

    /// <summary>
    /// Counts only unlocks whose achievement type belongs to groupId.
    /// </summary>
    public static long CountUnlocked(Profile profile, short groupId)
    {
      return Dao.EntityManager()
        .CreateNamedQuery<long>("AchievementUnlockEntity.countUnlocked")
        .SetParameter(1, profile.Id())
        .SetParameter(2, groupId)
        .GetSingleResult();
    }

    public AchievementUnlockEntity()
    {
    }

    public AchievementUnlockEntity(Profile profile, short? achievementTypeId)
    {
      this.profileId = profile.Id();
      this.achievementTypeId = achievementTypeId;
    }

    /// <summary>
    /// Returns only the profile part of the composite key.
    /// </summary>
    public override int? Id()
    {
      return profileId;
    }

    public void Save()
    {
      dao.Save(this);
    }
  }
}
