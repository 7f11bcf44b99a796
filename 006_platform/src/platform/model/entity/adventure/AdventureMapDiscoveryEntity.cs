/*
 * Records each map tile an adventure has seen as its own row, keyed by adventure id plus x and y,
 * so a tile is stored once per adventure. AdventureEntity builds these rows through the
 * (adventureId, Pos) constructor and reads them back through GetPos. DeleteByAdventure removes
 * every row of one adventure with a single named delete registered in the static constructor.
 * AdventureMapDiscoveryId is the matching composite key, and its equality and hash cover all three
 * fields.
 */
using System;
using platform.message;
using org.hibernate.annotations;
using java.lang;
using javax.persistence;
using adventure;

namespace platform.model.entity.adventure
{
    /// <summary>
    /// This Entity keeps track of all tiles a player has discovered
    /// on his travels.
    /// </summary>
	[Entity]
	[Table("adventure_map_discovery")]
	[IdClass(typeof(AdventureMapDiscoveryId))]
	[Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
	[NamedQuery("AdventureMapDiscoveryEntity.deleteByAdventure", "DELETE FROM AdventureMapDiscoveryEntity WHERE adventureId = ?")]
	public class AdventureMapDiscoveryEntity : BaseEntity<AdventureMapDiscoveryId>
	{
		private static Dao<AdventureMapDiscoveryEntity, AdventureMapDiscoveryId> dao = new Dao<AdventureMapDiscoveryEntity, AdventureMapDiscoveryId>();

		[Id]
		[Column("adventure_id")]
		public long? adventureId;
		[Id]
		[Column("x")]
		public int x;
		[Id]
		[Column("y")]
		public int y;

		static AdventureMapDiscoveryEntity()
		{
			NamedQueries.RegisterUpdate("AdventureMapDiscoveryEntity.deleteByAdventure", (EntityManager em, QueryParams p) => em.Query<AdventureMapDiscoveryEntity>().Where(r => Sql.Eq(r["adventureId"], p[1])).Delete());
		}

		public static void DeleteByAdventure(long? adventureId)
		{
			dao.ExecuteNamedQuery("AdventureMapDiscoveryEntity.deleteByAdventure", adventureId);
		}

		/// <summary>
		/// Parameterless constructor for the persistence layer. adventureId stays null, so Id()
		/// throws until it is set.
		/// </summary>
		public AdventureMapDiscoveryEntity()
		{
		}

        public AdventureMapDiscoveryEntity(long adventureId, Pos pos)
		{
			this.adventureId = adventureId;
            this.x = pos.x;
            this.y = pos.y;
		}

		public override AdventureMapDiscoveryId Id()
		{
			return new AdventureMapDiscoveryId(adventureId.Value, x, y);
		}

		public void Save()
		{
			dao.Save(this);
		}

        public Pos GetPos()
        {
            return new Pos(x, y);
        }
	}

	#region Class AdventureMapDiscoveryId
	[Embeddable]
	public class AdventureMapDiscoveryId : java.util.IJavaHashCode
	{
		internal long? adventureId;
		internal int? x, y;

		internal AdventureMapDiscoveryId()
		{
		}

		internal AdventureMapDiscoveryId(long adventureId, int x, int y)
		{
			this.adventureId = adventureId;
			this.x = x;
            this.y = y;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is AdventureMapDiscoveryId))
			{
				return false;
			}
			AdventureMapDiscoveryId o = (AdventureMapDiscoveryId) obj;

			// Nullable Equals treats two null fields as equal and a null against a value as
			// unequal.
			return adventureId.Equals(o.adventureId) && x.Equals(o.x) && y.Equals(o.y);
		}

		public override int GetHashCode()
		{
			return JavaHashCode();
		}

		public int JavaHashCode()
		{
			// Uses the same scheme as AdventureItemId with a third field: for field hashes a, hx
			// and hy the result is 83 * (83 * (83 * 7 + a) + hx) + hy.
			int hash = 7;
			hash = 83 * hash + (int) java.util.JavaHash.HashCode(adventureId.Value);
			hash = 83 * hash + (int) java.util.JavaHash.HashCode(x.Value);
			hash = 83 * hash + (int) java.util.JavaHash.HashCode(y.Value);
			return hash;
		}
	}
	#endregion
}
