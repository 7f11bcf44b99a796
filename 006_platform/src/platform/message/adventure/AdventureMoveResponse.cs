/*
 * Carries the outcome of an adventure move to the client: the new position, the id of the tile
 * there, any encountered mob, the visible mobs, and the walkable and discovered positions. The
 * tile must be non-null with an id, since the constructor reads its value.
 */
using System.Collections.Generic;
using adventure;
using platform.model.entity.adventure;

namespace platform.message.adventure {
	public class AdventureMoveResponse : Message {
		public readonly List<MapPos> discovered;
		public readonly AdventureMobEntity encounter;
		public readonly Pos position;
		public readonly int tileId;
		public readonly List<AdventureMobEntity> mobs;
		public readonly List<Pos> walkable;

		public AdventureMoveResponse( Pos position, AdventureTileTypeEntity tile, AdventureMobEntity encounter,
									  List<AdventureMobEntity> mobs, List<Pos> walkable, List<MapPos> discovered ) {
			this.position = position;
			tileId = tile.Id().Value;
			this.encounter = encounter;
			this.mobs = mobs;
			this.walkable = walkable;
			this.discovered = discovered;
		}
	}
}
