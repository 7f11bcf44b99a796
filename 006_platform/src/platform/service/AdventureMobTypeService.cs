/*
 * Loads every adventure mob type once, in the static constructor, into a read-only list and a map
 * keyed by the entity's short id. Lookups by id, the full list and random picks all read these two
 * shared collections afterwards. An id that is absent from the map throws ArgumentException rather
 * than returning null.
 */
using System;
using System.Collections.Generic;
using battle.util;
using java.util;
using platform.model.entity.adventure;

namespace platform.service {
	public class AdventureMobTypeService {
		private static readonly JavaHashMap<short, AdventureMobTypeEntity> idToType;
		private static readonly IList<AdventureMobTypeEntity> all;

		public static AdventureMobTypeEntity Get(short id) {
			AdventureMobTypeEntity type = idToType.Get(id);
			if (type == null) {
				throw new ArgumentException("Could not find mob type with id: " + id);
			}
			return type;
		}

        public static IList<AdventureMobTypeEntity> GetAll() {
			return all;
		}

        public static AdventureMobTypeEntity GetRandom() {
			int i = RandomUtil.Rnd(all.Count);
			return all[i];
		}

		static AdventureMobTypeService() {
            idToType = new JavaHashMap<short, AdventureMobTypeEntity>();
			all = AdventureMobTypeEntity.FindAll().AsReadOnly();
			foreach (var type in all) {
				idToType.Put(type.id.Value, type);
			}
		}
	}
}
