/*
 * Replies to the sender with this same instance, filled with the ids of every achievement the
 * sender has unlocked.
 */
using System.Collections.Generic;
using platform.model.entity.achievement;

namespace platform.message.achievement {
	public class GetUnlockedAchievements : AchievementMessage {
		internal List<short> unlockedAchievementIds;

		public override Message Handle() {
			unlockedAchievementIds = AchievementUnlockEntity.GetAllUnlocks( sender );
			return this;
		}
	}
}
