using System;
using platform.service;

namespace platform.message.room {
    //Messages dealing with a room has to be a subclass of this
    public abstract class RoomMessage : ReceivableMessage {

        //this is only available serverside
        [NonSerialized]
        protected internal Room room;
        
        public string roomName;

        public RoomMessage() {
        }

        public RoomMessage(Room room) {
            this.room = room;
            roomName = room.name;
        }

        /// <summary>
        /// Resolves the room from its name on the server side; a sender who is not a member is
        /// rejected unless the message is marked NoRoomRequired.
        /// </summary>
        public override void Init() {
            base.Init();
            if (roomName != null) {
                room = Room.FindByName(roomName);
            }
            // A null room (unknown name or no name sent) fails the same way as not being a member.
            if (room == null || !RoomRegistry.ProfilesFor(room).Contains(sender)) {
                if (!(this is NoRoomRequired))
                    throw new util.IllegalStateException("Not in room");
            }
        }
    }
}
