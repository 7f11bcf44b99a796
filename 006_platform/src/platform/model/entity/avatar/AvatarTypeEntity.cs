/*
 * Read-only catalog of avatar part images, each tagged with a set, a category and a body part.
 * Lookups go by id, or by set, category, part and file name together through a named query
 * registered in the static constructor. GetRandomPart instead loads the whole table and picks one
 * matching row at random.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using platform.message;
using org.hibernate.annotations;
using javax.persistence;
using battle.util;
using java.lang;

namespace platform.model.entity.avatar
{
	#region Class AvatarTypeEntity

	[Entity]
	[Table("avatar_types")]
	[NamedQuery("AvatarTypeEntity.forFilename", "SELECT at FROM AvatarTypeEntity at WHERE at.set=? AND at.type=? AND at.part=? AND at.filename=?")]
	[Immutable]
	[Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
	public class AvatarTypeEntity : BaseEntity<int?>
	{
		public enum Set
		{
			MALE_1,
			FEMALE_1
		}

		public enum Type
		{
			COMMON,
			UNLOCKABLE,
			STORE
		}

		public enum PartType
		{
			HEAD,
			BODY,
			LEG,
			ARM_BACK,
			ARM_FRONT
		}

		private static Dao<AvatarTypeEntity, int?> dao = new Dao<AvatarTypeEntity, int?>();

		[Id]
		[GeneratedValue]
		internal int? id;

		[Enumerated(EnumType.STRING)]
		public Type? type;
		[Enumerated(EnumType.STRING)]
		public PartType? part;
		public String filename;

		[Enumerated(EnumType.STRING)]
		[Column("avatar_set")]
		public Set? set;

		[Column("cost_multiplier")]
		[SkipInMessage]
		public double costMultiplier;

		static AvatarTypeEntity()
		{
			NamedQueries.Register("AvatarTypeEntity.forFilename", (em, p) => em.Query<AvatarTypeEntity>().Where(r => Sql.Eq(r["set"], p[1]) && Sql.Eq(r["type"], p[2]) && Sql.Eq(r["part"], p[3]) && Sql.Eq(r["filename"], p[4])).GetResultList());
		}

		public static List<AvatarTypeEntity> All()
		{
			return dao.FindAll();
		}

		public static AvatarTypeEntity Find(int? typeId)
		{
			return dao.FindById(typeId);
		}

		internal static AvatarTypeEntity Find(Set set, Type type, PartType partType, string filename)
		{
			// Arguments bind to positions 1 to 4 in the same order as the registered query: set,
			// type, part, filename.
			return dao.FindOneByNamedQuery("AvatarTypeEntity.forFilename", set, type, partType, filename);
		}

		public static AvatarTypeEntity GetRandomPart(Set avatarSet, Type type, PartType partType)
		{
			List<AvatarTypeEntity> avatarTypeEntities = new List<AvatarTypeEntity>();
			// Filtering happens in memory over All(), not in the query.
			foreach (AvatarTypeEntity avatarTypeEntity in All())
			{
				if (avatarTypeEntity.type == type && avatarTypeEntity.part == partType && avatarTypeEntity.set == avatarSet)
				{
					avatarTypeEntities.Add(avatarTypeEntity);
				}
			}
			// The random value is scaled by the match count and converted to an index: with 4
			// matches and 0.6 the product 2.4 becomes index 2. With no match the list is empty and
			// indexing it throws.
			return avatarTypeEntities[JavaMath.D2I(RandomUtil.Rnd() * avatarTypeEntities.Count)];
		}

		public override int? Id()
		{
			return id;
		}
	}
	#endregion
}
