/*
 * Holds which profiles are in which rooms in a Guava HashMultimap guarded by lock_, and sends the
 * room notifications. Entering adds the profile, tells the others about the newcomer and sends the
 * newcomer the full room information; on a first join it also sends a system chat line. Leaving
 * removes the profile and tells the remaining members. Disconnect, sign-out and exit-all each
 * remove the profile from every room. Query methods return copies, so callers iterate without
 * holding the lock.
 */
using com.google.common.collect;
using platform.message.chat;
using platform.message.room;
using platform.model.entity;

namespace platform.service
{
	public abstract class RoomRegistry
	{
		private static readonly HashMultimap<Room, Profile> roomProfileMultimap = HashMultimap<Room, Profile>.Create();
		private static readonly object lock_ = new object();

		public static void OnDisconnect(Profile profile)
		{
			RemoveUserFromAllRooms(profile);
		}

		public static void OnSignOut(Profile profile)
		{
			RemoveUserFromAllRooms(profile);
		}

		public static void OnExitRooms(Profile profile)
		{
			RemoveUserFromAllRooms(profile);
		}

		public static void OnExitRoom(Room room, Profile profile)
		{
			lock (lock_)
			{
				roomProfileMultimap.Remove(room, profile);
			}

			// Runs after the removal, so the leaving profile is not among the recipients.
			UserLeft(profile, room);
		}

		public static void OnEnterRoom(Room room, Profile profile)
		{
			bool alreadyInRoom = false;
			
			lock (lock_)
			{
				// Re-entering a room the profile is already in resends the room information but
				// skips the "You have joined" message.
				if (roomProfileMultimap.ContainsKey(room) && roomProfileMultimap.Get(room).Contains(profile))
					alreadyInRoom = true;
				else
					roomProfileMultimap.Put(room, profile);
			}
			
			UserJoined(profile, room);
			
			if (!alreadyInRoom)
				NotifySingleUserOfRoomJoin(profile, room);
		}

		public static System.Collections.Generic.List<Room> RoomsFor(Profile profile)
		{
			var ret = new System.Collections.Generic.List<Room>();
			lock (lock_)
			{
				foreach (Room room in roomProfileMultimap.KeySet())
				{
					if (roomProfileMultimap.ContainsEntry(room, profile))
						ret.Add(room);
				}
			}

			return ret;
		}
		
		public static System.Collections.Generic.List<Room> GetRooms()
		{
			var ret = new System.Collections.Generic.List<Room>();
			lock (lock_)
			{
				// HashMultimap drops a key when its last value is removed, so only occupied rooms
				// appear here.
				ret.AddRange(roomProfileMultimap.KeySet());
			}

			return ret;
		}
		
		public static System.Collections.Generic.List<Profile> ProfilesFor(Room room)
		{
			lock (lock_)
			{
				return new System.Collections.Generic.List<Profile>(roomProfileMultimap.Get(room));
			}
		}

		public static void NotifyRoomUsersOfUpdate(Profile profile)
		{
			foreach (Room room in RoomsFor(profile))
			{
				UserUpdated(profile, room);
			}
		}

		private static void UserJoined(Profile profile, Room room)
		{
			var profilesInRoom = ProfilesFor(room);
			var inRoomButNotMe = new System.Collections.Generic.List<Profile>();
			foreach (var r in profilesInRoom)
			{
				if (!r.Equals(profile))
				{
					inRoomButNotMe.Add(r);
				}
			}

			MessageCenter.Post(RoomInfo.UpdatedUser(room.name, profile), inRoomButNotMe);
			MessageCenter.Post(RoomInfo.FullInformation(room.name), profile);
		}

		private static void UserLeft(Profile profile, Room room)
		{
			MessageCenter.Post(RoomInfo.RemovedUser(room.name, profile), room);
		}

		private static void UserUpdated(Profile profile, Room room)
		{
			MessageCenter.Post(RoomInfo.UpdatedUser(room.name, profile), room);
		}

		private static void NotifySingleUserOfRoomJoin(Profile profile, Room room)
		{
			MessageCenter.Post(new RoomChatMessage(room.name, "System", "You have joined \"" + room.name + "\""), profile);
		}

		private static void RemoveUserFromAllRooms(Profile profile)
		{
			lock (lock_)
			{
				// Rooms are collected first so the multimap is not changed while its key set is
				// being enumerated.
				var rooms = new System.Collections.Generic.List<Room>();
				foreach (Room room in roomProfileMultimap.KeySet())
				{
					if (roomProfileMultimap.Get(room).Contains(profile))
					{
						rooms.Add(room);
					}
				}

				foreach (Room room in rooms)
				{
					roomProfileMultimap.Remove(room, profile);
					// Notifies while still holding lock_; the lock is reentrant, so the
					// ProfilesFor call made inside the post does not block.
					UserLeft(profile, room);
				}
			}
		}
	}
}
