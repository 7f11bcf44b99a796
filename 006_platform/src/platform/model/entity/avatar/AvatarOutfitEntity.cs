/*
 * Read-only catalog of avatar outfits, each naming up to five body-part ids plus an image,
 * description and category. Outfits are fetched by id, by name through a named query registered in
 * the static constructor, or all at once. GetAvatarTypeEntityIds flattens an outfit's set parts
 * into an array.
 */
using System;
using System.Collections.Generic;
using platform.message;
using org.hibernate.annotations;
using javax.persistence;

namespace platform.model.entity.avatar
{
	#region Class AvatarOutfitEntity

	[Entity]
	[Table("avatar_outfits")]
	[Immutable]
	[Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
	[NamedQuery("AvatarOutfitEntity.findByName", "SELECT at FROM AvatarOutfitEntity at WHERE at.name=?")]
	public class AvatarOutfitEntity : BaseEntity<int?>
	{
		public enum Type
		{
			COMMON,
			UNLOCKABLE,
			STORE
		}

		private static Dao<AvatarOutfitEntity, int?> dao = new Dao<AvatarOutfitEntity, int?>();

		[Id]
		internal int? id;
		public string name;

		[Enumerated(EnumType.STRING)]
		public Type? type;
		public string image;
		public string description;

		public int? head;
		public int? body;
		public int? leg;
		[Column("arm_back")]
		public int? armBack;
		[Column("arm_front")]
		public int? armFront;

		[Column("cost_multiplier")]
		[SkipInMessage]
		public double costMultiplier;

		static AvatarOutfitEntity()
		{
			NamedQueries.Register("AvatarOutfitEntity.findByName", (em, p) => em.Query<AvatarOutfitEntity>().Where(r => Sql.Eq(r["name"], p[1])).GetResultList());
		}

		public static AvatarOutfitEntity Find(int? id)
		{
			return dao.FindById(id);
		}

		public static AvatarOutfitEntity FindByName(String setName)
		{
			// Returns the one outfit whose name equals setName, through the named query registered
			// above.
			return dao.FindOneByNamedQuery("AvatarOutfitEntity.findByName", setName);
		}

		public static List<AvatarOutfitEntity> All()
		{
			return dao.FindAll();
		}

		public override int? Id()
		{
			return id;
		}

		/// <summary>
		/// Adds only the parts that are set, always in the order head, body, leg, back arm, front
		/// arm, so the array holds 0 to 5 ids. An outfit with only head and leg set yields [head,
		/// leg].
		/// </summary>
		public int?[] GetAvatarTypeEntityIds()
		{
			List<int?> avatarParts = new List<int?>();
			if (head != null)
			{
				avatarParts.Add(head);
			}
			if (body != null)
			{
				avatarParts.Add(body);
			}
			if (leg != null)
			{
				avatarParts.Add(leg);
			}
			if (armBack != null)
			{
				avatarParts.Add(armBack);
			}
			if (armFront != null)
			{
				avatarParts.Add(armFront);
			}
			return avatarParts.ToArray();
		}
	}
	#endregion
}
