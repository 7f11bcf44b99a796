/*
 * Loads all adventure tile types once, in the static constructor, into a read-only list and a map
 * keyed by Id().Value. Get throws ArgumentException for an unknown id instead of returning null.
 */
using System;
using System.Collections.Generic;
using java.util;
using platform.model.entity.adventure;

namespace platform.service {
	public class AdventureTileTypeService {
		private static readonly JavaHashMap<int, AdventureTileTypeEntity> idToType;
		private static readonly IList<AdventureTileTypeEntity> all;

		public static AdventureTileTypeEntity Get(int id) {
			AdventureTileTypeEntity type = idToType.Get(id);
			if (type == null) {
				throw new ArgumentException("Could not find tile with id: " + id);
			}
			return type;
		}

		public static IList<AdventureTileTypeEntity> GetAll() {
			return all;
		}

		static AdventureTileTypeService() {
			idToType = new JavaHashMap<int, AdventureTileTypeEntity>();
			all = AdventureTileTypeEntity.FindAll().AsReadOnly();
			foreach (var type in all) {
				idToType.Put(type.Id().Value, type);
			}
		}
	}
}
