namespace platform.message.battle {
	/// <summary>
	/// Sent to both players after a ranked game: each side's new rating, how much it moved, the
	/// rank before and after the game, and the wins still needed before a rank is shown.
	/// </summary>
	public class RatingUpdate : Message {
		private readonly int whiteRating;
		private readonly int whiteRatingChange;
		private readonly int blackRating;
		private readonly int blackRatingChange;
		private readonly int whiteRank;
		private readonly int whiteOldRank;
		private readonly int blackRank;
		private readonly int blackOldRank;
		private readonly int whiteWinsForRank;
		private readonly int blackWinsForRank;

		public RatingUpdate(int whiteRating, int whiteRatingChange, int blackRating, int blackRatingChange,
				int whiteRank, int whiteOldRank, int blackRank, int blackOldRank,
				int whiteWinsForRank, int blackWinsForRank) {
			this.whiteRating = whiteRating;
			this.whiteRatingChange = whiteRatingChange;
			this.blackRating = blackRating;
			this.blackRatingChange = blackRatingChange;
			this.whiteRank = whiteRank;
			this.whiteOldRank = whiteOldRank;
			this.blackRank = blackRank;
			this.blackOldRank = blackOldRank;
			this.whiteWinsForRank = whiteWinsForRank;
			this.blackWinsForRank = blackWinsForRank;
		}
	}
}
