namespace platform.message.achievement {
	/**
	 * ACTIVE:
	 * SERVER -> CLIENT:
	 * 
	 * AchievementUnlocked says that an achievement has been unlocked and sends the 
	 * client the type of the achievement so it can display details about it.
	 *
	 * 1. typeId (short)				Tells which achievement type the client should use
	 */
	public class AchievementUnlocked : Message {
		/// <summary>
		/// Nullable, so the message may carry no type id.
		/// </summary>
		private readonly short? typeId;

		public AchievementUnlocked( short? typeId ) {
			this.typeId = typeId;
		}
	}
}
