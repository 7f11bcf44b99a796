/*
 * Replies with every room and how many users it has. Handle ignores the request's content and
 * builds a new list from Room.GetRoomList, counting each room's profiles in RoomRegistry at that
 * moment.
 */
using System.Collections.Generic;
using platform.service;

namespace platform.message.room
{
    public class RoomsList : ReceivableMessage
    {
        /// <summary>
        /// Filled in the order the rooms collection is enumerated.
        /// </summary>
        internal LinkedList<RoomWithUsers> rooms = new LinkedList<RoomWithUsers>();

        public RoomsList()
        {
        }

        public RoomsList(ICollection<Room> rooms)
        {
            foreach (Room room in rooms)
            {
                this.rooms.AddLast(new RoomWithUsers(room, RoomRegistry.ProfilesFor(room).Count));
            }
        }

        public override Message Handle()
        {
            return new RoomsList(Room.GetRoomList());
        }

        internal class RoomWithUsers
        {
            internal Room room;

            /// <summary>
            /// A count taken when the list is built; it does not change if users join or leave
            /// later.
            /// </summary>
            internal int numberOfUsers;

            public RoomWithUsers(Room room, int numberOfUsers)
            {
                this.room = room;
                this.numberOfUsers = numberOfUsers;
            }
        }
    }
}
