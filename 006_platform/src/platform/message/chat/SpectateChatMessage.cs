/*
 * Posts a chat line to the spectators of the sender's game and sends no reply; fromPlayer travels
 * with the message.
 */
using platform.service;
using platform.service.spectate;

namespace platform.message.chat {
	public class SpectateChatMessage : ChatMessage {
		public bool fromPlayer;
		
		public SpectateChatMessage() {}

		public SpectateChatMessage(string from, string text) {
			this.from = from;
			this.text = text;
		}

		public override Message HandleChatMessage() {
			MessageCenter.Post(this, SpectateService.GetSpectatorsForSameGame(sender));
			return null;
		}
	}
}
