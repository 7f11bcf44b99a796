/*
 * Stores which item types an adventure holds, one row per adventure and item type, keyed by the
 * AdventureItemId pair. The static constructor binds each named query's text to a query builder.
 * DeleteByAdventure and FindItems reach their query only by name through the dao, so they depend
 * on that registration having run. AdventureItemId supplies the key's equality and hash for the
 * persistence layer.
 */
using System.Linq;
using System.Collections.Generic;
using org.hibernate.annotations;
using javax.persistence;

namespace platform.model.entity.adventure
{
	[Entity]
	[Table("adventure_items")]
	[IdClass(typeof(AdventureItemId))]
	[Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
	[NamedQuery("AdventureItemEntity.deleteByAdventure", "DELETE FROM AdventureItemEntity WHERE adventureId = ?")]
	[NamedQuery("AdventureItemEntity.find", "SELECT aie FROM AdventureItemEntity aie WHERE adventureId = ?")]
	public class AdventureItemEntity : BaseEntity<AdventureItemId>
	{
		private static Dao<AdventureItemEntity, AdventureItemId> dao = new Dao<AdventureItemEntity, AdventureItemId>();

		[Id]
		[Column("adventure_id")]
		public long adventureId;

		[Id]
		[Column("adventure_item_type_id")]
		public short adventureItemTypeId;

		static AdventureItemEntity()
		{
			// Parameters are positional and start at 1, so p[1] is the adventure id passed to
			// ExecuteNamedQuery or FindByNamedQuery.
			NamedQueries.RegisterUpdate("AdventureItemEntity.deleteByAdventure", (EntityManager em, QueryParams p) => em.Query<AdventureItemEntity>().Where(r => Sql.Eq(r["adventureId"], p[1])).Delete());
			NamedQueries.Register("AdventureItemEntity.find", (em, p) => em.Query<AdventureItemEntity>().Where(r => Sql.Eq(r["adventureId"], p[1])).GetResultList());
		}

		public static void DeleteByAdventure(long? adventureId)
		{
			dao.ExecuteNamedQuery("AdventureItemEntity.deleteByAdventure", adventureId);
		}

		public static List<AdventureItemEntity> FindItems(long? adventureId)
		{
			return dao.FindByNamedQuery("AdventureItemEntity.find", adventureId);
		}

		/// <summary>
		/// Builds a fresh key from the two columns on every call, so two calls give equal but
		/// distinct objects.
		/// </summary>
		public override AdventureItemId Id()
		{
			return new AdventureItemId(this.adventureId, this.adventureItemTypeId);
		}
	}

	#region Class AdventureItemId

	[Embeddable]
	public class AdventureItemId : java.util.IJavaHashCode
	{
		internal long? adventureId;
		internal short? adventureItemTypeId;

		internal AdventureItemId()
		{
		}

		internal AdventureItemId(long adventureId, short adventureItemTypeId)
		{
			this.adventureId = adventureId;
			this.adventureItemTypeId = adventureItemTypeId;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is AdventureItemId))
			{
				return false;
			}
			AdventureItemId o = (AdventureItemId) obj;

			return adventureId.Equals(o.adventureId) && adventureItemTypeId.Equals(o.adventureItemTypeId);
		}

		public override int GetHashCode()
		{
			return JavaHashCode();
		}

		public int JavaHashCode()
		{
			int hash = 7;
			// For field hashes a and b the result is 83 * (83 * 7 + a) + b, which is 48223 + 83a +
			// b. Value throws if a field is null, as it is after the parameterless constructor.
			hash = 83 * hash + (int) java.util.JavaHash.HashCode(adventureId.Value);
			hash = 83 * hash + (int) java.util.JavaHash.HashCode(adventureItemTypeId.Value);
			return hash;
		}
	}
	#endregion
}
