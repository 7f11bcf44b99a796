/*
 * Finds, creates and removes a profile's stored adventure. The Adventure object is assembled from
 * the adventure entity plus the mobs and items loaded by that entity's id.
 */
using System;
using adventure;
using platform.model.entity;
using platform.model.entity.adventure;

namespace platform.service {
	public class AdventureService {
		public static Adventure GetAdventure(Profile p) {
			var entity = AdventureEntity.Find(p);
			if (entity == null) {
				return null;
			}
			return new Adventure(
				entity,
				AdventureMobEntity.Find(entity.id.Value),
				AdventureItemEntity.FindItems(entity.id)
			);
		}

		/// <summary>
		/// An existing adventure on the same map, compared by name, is resumed as it is. One on a
		/// different map is deleted and replaced by a fresh adventure placed at the map's start
		/// position.
		/// </summary>
		public static Adventure StartAdventure(Profile sender, AdventureMapEntity map) {
			AdventureEntity entity = AdventureEntity.Find(sender);
			if (entity != null) {
				if (!entity.map.name.Equals(map.name)) {
					entity.Delete();
				} else {
					return new Adventure(
						entity,
						AdventureMobEntity.Find(entity.id.Value),
						AdventureItemEntity.FindItems(entity.id)
					);
				}
			}
			var tson = new AdventureEntity(sender, map);
			tson.SetPosition(new Pos(map.startX, map.startY));
			// The entity is saved before the mob populator and the lookups below run, because they
			// work with the stored entity and read its id.
			tson.Save();

			new MobPopulator().CreateMobs(tson);

			var adventure = new Adventure(
				tson,
				AdventureMobEntity.Find(tson.id.Value),
				AdventureItemEntity.FindItems(tson.id)
			);

			// Only a newly created adventure gets its visible tiles computed from the start
			// position; the resume branch above returns without this call.
			adventure.UpdateVisibleTiles(tson.GetPos());
			
			return adventure;
		}

		public static void DeleteAdventure(Profile profile) {
			AdventureEntity entity = AdventureEntity.Find(profile);
			if (entity == null) {
				return;
			}
			entity.Delete();
		}
	}
}
