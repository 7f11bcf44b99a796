/*
 * Records which non-common avatar parts a profile has unlocked, one row per profile and part type.
 * Unlock refuses COMMON types and UnlockAll skips them. HasUnlocked and GetAllUnlocks read the
 * rows through named queries bound in the static constructor, and DeleteAllUnlocks clears all of a
 * profile's rows. AvatarUnlockId gives the composite key its equality and hash.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using org.hibernate.annotations;
using javax.persistence;
using java.util;
using platform.model.entity.avatar;
using platform.message;
using platform.model;

namespace platform.model.entity.avatar
{

	[Entity]
	[Table("avatar_unlocks")]
	[IdClass(typeof(AvatarUnlockId))]
	[NamedQuery("AvatarUnlockEntity.hasUnlocked", "SELECT 1 FROM AvatarUnlockEntity au WHERE au.profileId=? AND au.avatarTypeId=?")]
	[NamedQuery("AvatarUnlockEntity.getAllUnlocks", "SELECT au.avatarTypeId FROM AvatarUnlockEntity au WHERE au.profileId=?")]
	[NamedQuery("AvatarUnlockEntity.deleteAllUnlocks", "DELETE FROM AvatarUnlockEntity au WHERE au.profileId=?")]
	[Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
	public class AvatarUnlockEntity : BaseEntity<int?>
	{

		public class AvatarUnlockId : IJavaHashCode
		{
			[Id]
			[Column("profile_id")]
			internal int? profileId;

			[Id]
			[Column("avatar_type_id")]
			internal int? avatarTypeId;

			public override bool Equals(Object obj)
			{
				if (!(obj is AvatarUnlockId))
				{
					return false;
				}
				AvatarUnlockId o = (AvatarUnlockId) obj;

				return avatarTypeId.Equals(o.avatarTypeId) && profileId.Equals(o.profileId);
			}

			public override int GetHashCode()
			{
				return JavaHashCode();
			}

			public int JavaHashCode()
			{
				int hash = 7;
				// A null field hashes as 0 here instead of throwing. For field hashes p and t the
				// result is 67 * (67 * 7 + p) + t, which is 31423 + 67p + t.
				hash = 67 * hash + (profileId != null ? JavaHash.HashCode(profileId.Value) : 0);
				hash = 67 * hash + (avatarTypeId != null ? JavaHash.HashCode(avatarTypeId.Value) : 0);
				return hash;
			}
		}

		private static Dao<AvatarUnlockEntity, int?> dao = new Dao<AvatarUnlockEntity, int?>();

		[Id]
		[Column("profile_id")]
		internal int? profileId;

		[Id]
		[Column("avatar_type_id")]
		internal int? avatarTypeId;

		static AvatarUnlockEntity()
		{
			// hasUnlocked selects the constant 1 for each matching row, so callers only check
			// whether the result list is empty.
			NamedQueries.Register("AvatarUnlockEntity.hasUnlocked", (em, p) => em.Query<AvatarUnlockEntity>().Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["avatarTypeId"], p[2])).Select<object>(r => 1));
			NamedQueries.Register("AvatarUnlockEntity.getAllUnlocks", (em, p) => em.Query<AvatarUnlockEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Select<object>(r => r.Int("avatarTypeId")));
			NamedQueries.RegisterUpdate("AvatarUnlockEntity.deleteAllUnlocks", (EntityManager em, QueryParams p) => em.Query<AvatarUnlockEntity>().Where(r => Sql.Eq(r["profileId"], p[1])).Delete());
		}

		public static bool HasUnlocked(Profile profile, AvatarTypeEntity avatarType)
		{
			return Dao.EntityManager().CreateNamedQuery("AvatarUnlockEntity.hasUnlocked").SetParameter(1, profile.Id()).SetParameter(2, avatarType.Id()).GetResultList().Count != 0;
		}

		public static AvatarUnlockEntity Unlock(Profile profile, AvatarTypeEntity avatarType)
		{
			// COMMON types are rejected with ArgumentException before any row is built or saved,
			// matching UnlockAll, which skips them.
			if (avatarType.type == AvatarTypeEntity.Type.COMMON)
			{
				throw new ArgumentException("You can't unlock common avatar parts.");
			}
			AvatarUnlockEntity avatarUnlock = new AvatarUnlockEntity(profile, avatarType.Id());
			avatarUnlock.Save();
			return avatarUnlock;
		}

		public static List<int> GetAllUnlocks(Profile profile)
		{
			// Returns only the avatar type ids, read as ints from the avatarTypeId column.
			return Dao.EntityManager().CreateNamedQuery<int>("AvatarUnlockEntity.getAllUnlocks").SetParameter(1, profile.Id()).GetResultList();
		}

		public static void DeleteAllUnlocks(Profile profile)
		{
			dao.ExecuteNamedQuery("AvatarUnlockEntity.deleteAllUnlocks", profile.Id());
		}

		public static void UnlockAll(Profile profile)
		{
			// Writes rows with InsertRow directly rather than through Save, one for each
			// non-common type in the whole table.
			foreach (AvatarTypeEntity avatarType in AvatarTypeEntity.All())
			{
				// Common avatar parts need no unlock row
				if (avatarType.type != AvatarTypeEntity.Type.COMMON)
				{
					Dao.EntityManager().InsertRow("avatar_unlocks", new string[]{"profile_id", "avatar_type_id"}, new object[]{profile.Id(), avatarType.Id()}, true);
				}
			}
		}

		public AvatarUnlockEntity()
		{
		}

		/// <summary>
		/// profileId is read from the profile, and avatarTypeId is stored exactly as given.
		/// </summary>
		public AvatarUnlockEntity(Profile profile, int? avatarTypeId)
		{
			this.profileId = profile.Id();
			this.avatarTypeId = avatarTypeId;
		}

		/// <summary>
		/// Reports only the profile id, so every unlock row of one profile returns the same value.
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
