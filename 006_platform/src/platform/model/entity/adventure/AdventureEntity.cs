using System;
using System.Collections.Generic;
using System.Linq;
using org.hibernate.annotations;
using adventure;

namespace platform.model.entity.adventure
{
	#region Class AdventureEntity

	/// <summary>
	/// An adventure object saves the position and progress
	/// of a logged player. There's only one per player.
	/// </summary>
	[javax.persistence.Entity]
	[javax.persistence.Table("adventures")]
	[javax.persistence.NamedQuery("AdventureEntity.byProfile", "SELECT ae FROM AdventureEntity ae WHERE ae.profileId = ?")]
	[javax.persistence.NamedQuery("AdventureEntity.byProfileMap", "SELECT ae FROM AdventureEntity ae WHERE ae.profileId = ? AND ae.map = ?")]
	public class AdventureEntity : BaseEntity<long?>
	{
		/// <summary>
		/// The DAO is keyed by the generated long id.
		/// </summary>
		private static Dao<AdventureEntity, long?> dao = new Dao<AdventureEntity, long?>();

		[javax.persistence.Id, javax.persistence.GeneratedValue]
		public long? id;

		[javax.persistence.Id, javax.persistence.Column("profile_id")]
		public int? profileId;

		/// <summary>
		/// Every adventure must reference a map, because the join column is not nullable.
		/// </summary>
		[javax.persistence.Id, javax.persistence.ManyToOne(optional = false), javax.persistence.JoinColumn("map_id", nullable = false)]
		public AdventureMapEntity map;

		/// <summary>
		/// The current tile position. Turn counts the steps taken.
		/// </summary>
		public int x, y;

		private int turn;

		static AdventureEntity()
		{
			javax.persistence.NamedQueries.Register("AdventureEntity.byProfile", (em, p) => em.Query<AdventureEntity>().Where(r => javax.persistence.Sql.Eq(r["profileId"], p[1])).GetResultList());
			javax.persistence.NamedQueries.Register("AdventureEntity.byProfileMap", (em, p) => em.Query<AdventureEntity>().Where(r => javax.persistence.Sql.Eq(r["profileId"], p[1]) && javax.persistence.Sql.Eq(r["map"], p[2])).GetResultList());
		}

		/// <summary>
		/// Returns one adventure per profile.
		/// </summary>
		public static AdventureEntity Find(Profile profile)
		{
			return dao.FindOneByNamedQuery("AdventureEntity.byProfile", profile.Id());
		}

		/// <summary>
		/// Discovered tiles are owned by the adventure. The full cascade and orphan removal mean
		/// that removing a tile here deletes its row. They are fetched eagerly with a join.
		/// </summary>
		[javax.persistence.OneToMany(cascade = new javax.persistence.CascadeType[]{ javax.persistence.CascadeType.ALL }, mappedBy = "adventureId", fetch = javax.persistence.FetchType.EAGER, orphanRemoval = true)]
		[Fetch(FetchMode.JOIN)]
		public ICollection<AdventureMapDiscoveryEntity> discovered = new java.util.JavaHashSet<AdventureMapDiscoveryEntity>();

		public AdventureEntity()
		{
		}

		public AdventureEntity(Profile profile, AdventureMapEntity map)
		{
			this.profileId = profile.Id();
			this.map = map;
		}

		public override long? Id()
		{
			return id;
		}

		public Pos GetPos()
		{
			return new Pos(x, y);
		}

		/// <summary>
		/// Checks if the tile at a specific position is visible
		/// (i.e. discovered) to a player.
		/// 
		/// This method does NOT check if a tile is within the line of sight,
		/// but rather returns whether the player has discovered a specified tile
		/// at any time during the adventure.
		/// </summary>
		/// <param name="pos">Position to check</param>
		/// <returns>Whether the tile is visible to the player</returns>
		public bool IsVisible(Pos pos)
		{
			// A linear scan over every discovered tile.
			foreach (AdventureMapDiscoveryEntity d in discovered)
			{
				if (d.GetPos().Equals(pos))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Generates a list of discovered positions on the map.
		/// </summary>
		/// <returns>List of positions</returns>
		public List<MapPos> Discovered()
		{
			List<MapPos> ret = new List<MapPos>();
			foreach (AdventureMapDiscoveryEntity d in discovered)
			{
				Pos p = d.GetPos();
				// Each tile id is looked up from the map, and that lookup parses the whole tile
				// string each time.
				ret.Add(new MapPos(p, map.GetTileId(p)));
			}
			return ret;
		} 

		/// <summary>
		/// Adds newly visible tiles to the discovered ones.
		/// </summary>
		/// <param name="visibleTiles">Visible tiles</param>
		/// <returns>
		/// List of the newly added visible tiles</returns>
		public List<MapPos> MergeDiscovered(ICollection<Pos> visibleTiles)
		{
			// Snapshot taken before adding, so duplicates within visibleTiles itself are not
			// filtered against each other here.
			var already = Discovered();
			List<MapPos> add = new List<MapPos>();
			foreach (Pos pos in visibleTiles)
			{
				// check first if tile is already discovered
				if (!already.Any(m => pos.Equals(m)))
				{
                    // skip positions that lie outside the map
                    if (map.IsOnMap(pos))
                    {
                        add.Add(new MapPos(pos, map.GetTileId(pos)));
                        // Requires a saved adventure: id.Value throws while id is still null.
                        discovered.Add(new AdventureMapDiscoveryEntity(id.Value, pos));
                    }
				}
			}
			// The return value holds only the tiles added in this call, not every discovered tile.
			return add;
		}

		public void SetPosition(Pos pos)
		{
			this.x = pos.x;
			this.y = pos.y;
		}

		public void IncTurn()
		{
			this.turn += 1;
		}

		public int Turn()
		{
			return turn;
		}

		public void Save()
		{
			AdventureEntity entity = dao.Save(this);
			// The id is copied back from the saved instance, because Save may return a different
			// managed object that carries the generated id.
			id = entity.id;
		}

		public void Delete()
		{
			// Mobs and items are deleted before the adventure itself. Discovered tiles go with it
			// through the cascade.
			AdventureMobEntity.DeleteByAdventure(id.Value);
			AdventureItemEntity.DeleteByAdventure(id);
			dao.Delete(this);
		}

		public override string ToString()
		{
			return "[Adventure]";
		}
	}
	#endregion
}
