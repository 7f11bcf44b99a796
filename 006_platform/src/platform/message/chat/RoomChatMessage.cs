/*
 * Posts a chat line to a room, but only when the room name is found and the sender is among that
 * room's profiles.
 */
using platform.service;

namespace platform.message.chat {
	public class RoomChatMessage : ChatMessage {
		public string roomName;

		public RoomChatMessage() {}
		
		public RoomChatMessage(string roomName, string from, string text) {
			this.roomName = roomName;
			this.from = from;
			this.text = text;
		}

		public override Message HandleChatMessage() {
			// A missing room name is treated the same as an unknown room.
			Room room = roomName == null ? null : Room.FindByName(roomName);

			if (room == null || !RoomRegistry.ProfilesFor(room).Contains(sender)) return Fail("Not in room.");
			MessageCenter.Post(this, room);
			return null;
		}
	}
}
