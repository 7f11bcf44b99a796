/*
 * Handles three ways a sender joins chat rooms: by exact name, by a base name passed to
 * FindAvailableChatRoom with a cap, and by a list of names. Each path first calls
 * ModeratorService.UpdateBan for the sender and room and stops that join with a notice while a ban
 * has time left. An admitted join is registered with RoomRegistry.OnEnterRoom, and the single-room
 * paths also post a RoomEnter back to the sender.
 */
namespace platform.message.room
{
	using MessageCenter = platform.service.MessageCenter;
	using RoomChatMessage = platform.message.chat.RoomChatMessage;
	using Room = platform.service.Room;
	using ModeratorService = platform.service.moderator.ModeratorService;
	using RoomRegistry = platform.service.RoomRegistry;
	using JString = java.lang.JString;
	using Message = platform.message.Message;

	public class RoomEnter : RoomMessage, NoRoomRequired
	{
		public RoomEnter()
		{
		}
		public RoomEnter(string roomName)
		{
			this.roomName = roomName;
		}

		public override Message Handle()
		{
			Room room = Room.FindOrCreateByName(roomName);
			// A positive result is the remaining ban time, which BanMessage turns into the notice
			// text; zero or less lets the join go on.
			long timeLeft = ModeratorService.UpdateBan(sender, room);
			if (timeLeft > 0)
			{
				MessageCenter.Post(new RoomChatMessage("[Notice]", "System", ModeratorService.BanMessage(timeLeft, room.name)), sender);
				return Fail();
			}

			if (room.CanEnter(sender))
			{
				MessageCenter.Post(new RoomEnter(room.name), sender);
				RoomRegistry.OnEnterRoom(room, sender);
				return null;
			}
			// A refused join still gets a RoomEnter back, naming the notice pseudo-room instead of
			// the requested room, followed by the full-room chat line.
			MessageCenter.Post(new RoomEnter("[Notice]"), sender);
			MessageCenter.Post(new RoomChatMessage("[Notice]", "System", "Room [" + roomName + "] is full."), sender);
			return Fail();
		}
	}

	public class RoomEnterFree : RoomMessage, NoRoomRequired
	{
		private const int AUTOJOIN_CAP_DEFAULT = 100;
		private const int AUTOJOIN_CAP_TRADING = 100;

		public RoomEnterFree()
		{
		}
		public RoomEnterFree(string roomName)
		{
			this.roomName = roomName;
		}

		public override Message Handle()
		{
			int cap = AUTOJOIN_CAP_DEFAULT;
			if (JString.EqualsIgnoreCase("trading", roomName))
			{
				cap = AUTOJOIN_CAP_TRADING;
			}
			// Trading is matched case-insensitively to pick its cap; unlike RoomEnter, no CanEnter
			// check follows the room lookup.
			Room room = Room.FindAvailableChatRoom(roomName, cap);
			long timeLeft = ModeratorService.UpdateBan(sender, room);
			if (timeLeft > 0)
			{
				MessageCenter.Post(new RoomChatMessage("[Notice]", "System", ModeratorService.BanMessage(timeLeft, room.name)), sender);
				return Fail();
			}
			MessageCenter.Post(new RoomEnter(room.name), sender);
			RoomRegistry.OnEnterRoom(room, sender);
			return null;
		}
	}

	public class RoomEnterMulti : ReceivableMessage
	{
		public string[] roomNames;

		public override Message Handle()
		{
			if (roomNames == null)
			{
				throw new System.ArgumentException("RoomEnterMulti is missing the 'roomNames' argument.");
			}

			// Each name is handled on its own: a ban or a full room only posts a notice for that
			// name and the loop goes on, and rooms joined here get no RoomEnter reply.
			foreach (string roomName in roomNames)
			{
				Room room = Room.FindOrCreateByName(roomName);
				long timeLeft = ModeratorService.UpdateBan(sender, room);
				if (timeLeft > 0)
				{
					MessageCenter.Post(new RoomChatMessage("[Notice]", "System", ModeratorService.BanMessage(timeLeft, room.name)), sender);
				}
				else if (room.CanEnter(sender))
				{
					RoomRegistry.OnEnterRoom(room, sender);
				}
				else
				{
					MessageCenter.Post(new RoomChatMessage("[Notice]", "System", "Room [" + roomName + "] is full."), sender);
				}
			}
			return this;
		}
	}
}
