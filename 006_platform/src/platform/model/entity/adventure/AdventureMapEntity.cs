/*
 * Holds a named map whose tile ids are stored as one comma-separated string in row-major order,
 * together with its size and start point. Tiles parses that string into a flat width * height
 * array on each call. GetTileId turns a position into an index into that array once IsOnMap has
 * checked both bounds.
 */
using System;
using System.Collections.Generic;
using platform.message;
using org.hibernate.annotations;
using javax.persistence;
using java.lang;
using adventure;

namespace platform.model.entity.adventure
{
	[Entity]
	[Table("adventure_maps")]
	[Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
	public class AdventureMapEntity : BaseEntity<string>
	{
		private static Dao<AdventureMapEntity, string> dao = new Dao<AdventureMapEntity, string>();

		[Id]
		public string name;
		private string tiles;
		public int width, height;
		[Column("start_x")]
		public int startX;
		[Column("start_y")]
		public int startY;

		/// <summary>
		/// Maps are keyed by name, so this lookup is by primary key.
		/// </summary>
		public static AdventureMapEntity Find(string name)
		{
			return dao.FindById(name);
		}

		public static List<AdventureMapEntity> All()
		{
			return dao.FindAll();
		}

		public AdventureMapEntity()
		{
		}

		public AdventureMapEntity(string name, string tiles, int width, int height, int startX, int startY)
		{
			this.name = name;
			this.tiles = tiles;
			this.width = width;
			this.height = height;
			this.startX = startX;
			this.startY = startY;
		}

		public override string Id()
		{
			return name;
		}

		public int[] Tiles()
		{
			// The array size comes from width and height, not from the number of entries, so
			// positions the string does not reach stay 0.
			int[] matrix = new int[width * height];
			int i = 0;
			foreach (string tiletype in JString.Split(tiles, ","))
			{
				matrix[i++] = JavaNumbers.ParseInt(tiletype);
			}
			return matrix;
		}

		public void Save()
		{
			dao.Save(this);
		}

        public int GetTileId(Pos pos)
        {
            // Row-major index: on a map 10 wide, position (3, 2) maps to 3 + 2 * 10 = 23.
            int index = pos.x + pos.y * this.width;
            int[] tiles = Tiles();

            // Off-map positions throw rather than return a default tile.
            if (!IsOnMap(pos))
            {
                throw new ArgumentException("Invalid map coordinates (out of bounds)!");
            }
            
            return tiles[index];
        }

        /// <summary>
        /// Both coordinates within the map; a flattened index alone would let x wrap onto the next
        /// row.
        /// </summary>
        public bool IsOnMap(Pos pos)
        {
            return pos.x >= 0 && pos.x < width && pos.y >= 0 && pos.y < height;
        }
	}
}
