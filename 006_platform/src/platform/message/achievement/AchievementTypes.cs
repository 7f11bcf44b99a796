using System.Collections.Generic;
using platform.model.entity.achievement;

namespace platform.message.achievement {
	/**
	 * ACTIVE:
	 * CLIENT <-> SERVER:
	 *  
	 *  AchievementTypes is used to receive all possible achievement types.
	 *  
	 *  Client
	 *  1. types[]                                  All the possible achievements.
	 */
	public class AchievementTypes : AchievementMessage {
		/// <summary>
		/// Filled when the message object is constructed, so the reply carries the types as they
		/// were at decode time.
		/// </summary>
		private readonly List<AchievementTypeEntity> achievementTypes = AchievementTypeEntity.All();

		/// <summary>
		/// Returns itself, so the list loaded above is what the client receives.
		/// </summary>
		public override Message Handle() {
			return this;
		}
	}
}
