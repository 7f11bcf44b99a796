/*
 * Represents a chat room by its name, compared without regard to case. Four listed rooms exist
 * from startup and are what GetRoomList returns. Any other name becomes an unlisted room, stored
 * lower-cased, the first time FindOrCreateByName sees it. Lookups and creation share a lock on the
 * Room type, and occupancy comes from RoomRegistry.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using java.lang;
using java.util;
using platform.model.entity;
using static platform.model.entity.Profile;

namespace platform.service
{
	public class Room : IJavaHashCode
	{
		static Room()
		{
			// Static field initializers run before this body, so listedRooms already exists here;
			// General and Trading are marked autoIncrement.
			listedRooms.Add(new Room("General", true));
			listedRooms.Add(new Room("Trading", true));
			listedRooms.Add(new Room("Newbie"));
			listedRooms.Add(new Room("Scrolls"));
		}

		private static readonly List<Room> listedRooms = new List<Room>();
		private static readonly ConcurrentDictionary<string, Room> unlistedRooms = new ConcurrentDictionary<string, Room>();
		
		public string name;
		
		public bool autoIncrement;

		public Room(string name)
		{
			this.name = name;
		}

		public Room(string name, bool autoIncrement)
		{
			this.name = name;
			this.autoIncrement = autoIncrement;
		}
		
		public static Room FindByName(string name)
		{
			// The type lock is reentrant, and FindOrCreateByName relies on that when it calls this
			// method while already holding it.
			lock (typeof(Room))
			{
				string lowerName = java.lang.JString.ToLowerCase(name);
				
				foreach (Room listedRoom in listedRooms)
				{
					if (java.lang.JString.EqualsIgnoreCase(listedRoom.name, lowerName))
					{
						return listedRoom;
					}
				}

				// Unlisted rooms are keyed by the lower-cased name, so "Foo" and "FOO" find the
				// same room.
				return unlistedRooms.ContainsKey(lowerName) ? unlistedRooms[lowerName] : null;
			}
		}

		public static Room FindOrCreateByName(string name)
		{
			lock (typeof(Room))
			{
				Room room = FindByName(name);
				if (room != null)
				{
					return room;
				}
				return CreateUnlistedRoom(name);
			}
		}

		public static Room FindAvailableChatRoom(string name, int autojoinCap)
		{
			int i = 1;
			Room room = GetNumberedRoom(name, i);
			// Tries name-1, name-2 and so on, creating each as needed, and stops at the first room
			// with no more than autojoinCap occupants; e.g. with a cap of 50 and 51 people in
			// General-1, General-2 is returned.
			while (RoomRegistry.ProfilesFor(room).Count > autojoinCap)
			{
				room = GetNumberedRoom(name, ++i);
			}
			return room;
		}

		public bool CanEnter(Profile profile)
		{
			return CanEnter(profile, 100);
		}

		public bool CanEnter(Profile profile, int maxLimit)
		{
			if (profile.adminRole.IsAtLeast(AdminRole.Moderator))
			{
				return true;
			}

			// The count is taken before joining, so under the default limit of 100 a room can
			// reach 101 occupants; moderators and above skip the check.
			return RoomRegistry.ProfilesFor(this).Count <= maxLimit;
		}
		
		public static ICollection<Room> GetRoomList()
		{
			return listedRooms;
		}

		private static Room CreateUnlistedRoom(string name)
		{
			var lowerName = java.lang.JString.ToLowerCase(name);
			var ret = new Room(lowerName);
			unlistedRooms[lowerName] = ret;
			return ret;
		}

        private static Room GetNumberedRoom(string name, int i) =>
            FindOrCreateByName($"{name}-{i}");

		public override bool Equals(object o)
		{
			return o is Room && java.lang.JString.EqualsIgnoreCase(name, ((Room) o).name);
		}
		
		public override int GetHashCode()
		{
			return JavaHashCode();
		}
		
		public int JavaHashCode()
		{
			int result = 3;
			// The hash is 29 × 3 plus the name's string hash, or 87 for a null name.
			result = 29 * result + (name != null?java.lang.JString.HashCode(name):0);
			return result;
		}
	}
}
