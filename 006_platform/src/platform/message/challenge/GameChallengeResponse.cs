using platform.model.entity;

namespace platform.message.challenge {
	/// <summary>
	/// Tells a challenger the outcome of their challenge.
	/// </summary>
	public class GameChallengeResponse : Message {
		internal Profile from;
		internal Profile to;
		internal Status status;

		public enum Status {
			ACCEPT,
			DECLINE,
			CANCEL,
			TIMEOUT
		}

		public GameChallengeResponse(Profile from, Profile to, Status status) {
			this.from = from;
			this.to = to;
			this.status = status;
		}

		public static Message Accept(Profile from, Profile to) {
			return new GameChallengeResponse(from, to, Status.ACCEPT);
		}
		
		public static Message Decline(Profile from, Profile to) {
			return new GameChallengeResponse(from, to, Status.DECLINE);
		}

		public static Message Cancel(Profile from, Profile to) {
			return new GameChallengeResponse(from, to, Status.CANCEL);
		}

		public static Message Timeout(Profile from, Profile to) {
			// A timeout is sent with the DECLINE status, so the client cannot tell it apart from a
			// refusal.
			return new GameChallengeResponse(from, to, Status.DECLINE);
		}
	}
}
