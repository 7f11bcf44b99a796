/*
 * Leaves one room, or every room of the sender when the message carries no room, then answers Ok.
 */
namespace platform.message.room
{
	using RoomRegistry = platform.service.RoomRegistry;
	using Room = platform.service.Room;
	using Message = platform.message.Message;

	public class RoomExit : RoomMessage, NoRoomRequired
	{
		public RoomExit()
		{
		}
		public RoomExit(Room room) : base(room)
		{
		}

		public override Message Handle()
		{
			if (room == null)
			{
				RoomRegistry.OnExitRooms(sender);
			}
			else
			{
				RoomRegistry.OnExitRoom(room, sender);
			}
			return Ok();
		}
	}
}
