/*
 * Serves as a static front for friends, friend requests, blocking and online presence. It passes
 * profile uuids to two repositories and maps the users they return back to profiles. Lists skip
 * users that have no profile, while request conversion throws for them. Presence changes set or
 * delete the profile's ServerProfile and its local joined flag, then relay a FriendUpdate to
 * friends who are in the lobby. When the profile itself is in the lobby, its friend, request and
 * block lists are also pushed back to it.
 */
using System;
using System.Collections.Generic;
using platform.message.friend;
using platform.model.entity;
using platform.service.friend.dummy;
using platform.service.relay;
using platform.util;

namespace platform.service.friend
{
	using Server = platform.model.entity.Server;
	public class FriendService
	{
		/// <summary>
		/// Friends and blocks go through repo, and requests through requestRepo; each is a separate
		/// FriendStore instance.
		/// </summary>
		private static readonly FriendRepository repo = new FriendStore();
		private static readonly FriendRequestRepository requestRepo = new FriendStore();

		public static List<Person> GetFriends(Profile profile)
		{
			return ToPersonList(repo.GetFriendsForUser(profile.userUuid));
		}

		public static List<Request> GetPendingRequests(Profile profile)
		{
			return ToPersonRequestList(requestRepo.GetPendingRequestsForUser(profile.userUuid));
		}

		public static FriendRequest RequestFriend(Profile requester, Profile toRequest)
		{
			return requestRepo.CreateRequest(requester.userUuid, toRequest.userUuid);
		}

		public static FriendRequest AcceptFriend(string requestId)
		{
			return requestRepo.AcceptRequest(requestId);
		}

		public static FriendRequest DeclineFriendRequest(string requestId)
		{
			return requestRepo.DeclineRequest(requestId);
		}

		public static void RemoveFriend(Profile profile, Profile toRemove)
		{
			repo.RemoveFriend(profile.userUuid, toRemove.userUuid);
		}

		/// <summary>
		/// A null request, such as the one the dummy repository returns, is ignored; otherwise both
		/// sides receive the update. CreateRequest throws if either profile no longer exists.
		/// </summary>
		public static void SendFriendRequestUpdate(FriendRequest friendRequest)
		{
			if (friendRequest == null)
			{
				return;
			}
			FriendRequestUpdate friendRequestUpdate = new FriendRequestUpdate(CreateRequest(friendRequest));
			MessageCenter.Post(friendRequestUpdate, friendRequestUpdate.request.from.profile, friendRequestUpdate.request.to.profile);
		}

		public static List<string> GetBlockedPersons(Profile profile)
		{
			return ToUsernameList(repo.GetBlockedUsersForUser(profile.userUuid));
		}

		public static void BlockPerson(Profile profile, Profile toBlock)
		{
			repo.Block(profile.userUuid, toBlock.userUuid);
		}

		public static void UnblockPerson(Profile profile, Profile toUnblock)
		{
			repo.Unblock(profile.userUuid, toUnblock.userUuid);
		}

		/// <summary>
		/// Any repository error is logged and treated as not blocked.
		/// </summary>
		public static bool HasBlocked(Profile blocker, Profile blocked)
		{
			try
			{
				return repo.HasBlocked(blocker.userUuid, blocked.userUuid);
			}
			catch (Exception ex)
			{
				LogUtil.game.Error(ex.Message, ex);
				return false;
			}
		}

		/// <summary>
		/// Only LOBBY, GAME and SPECTATE delete a state and clear a flag; any other state just
		/// notifies. Friends receive a null ServerProfile, and the profile itself gets no list
		/// refresh.
		/// </summary>
		public static void OfflineAndNotifyFriends(Profile profile, ServerProfile.OnlineState offlineState)
		{
			if (offlineState == ServerProfile.OnlineState.LOBBY)
			{
				ServerProfile.Delete(profile, offlineState);
				profile.LocalData().joinedLobby = false;
			}
			else if (offlineState == ServerProfile.OnlineState.GAME)
			{
				ServerProfile.Delete(profile, offlineState);
				profile.LocalData().joinedGame = false;
			}
			else if (offlineState == ServerProfile.OnlineState.SPECTATE)
			{
				ServerProfile.Delete(profile, offlineState);
				profile.LocalData().joinedSpectate = false;
			}
			_UpdateAndNotifyFriends(profile, null);
		}

		public static void UpdateAndNotifyFriends(Profile profile, ServerProfile.OnlineState state, long? gameId)
		{
			// The returned ServerProfile is what friends receive in the update.
			ServerProfile serverProfile = ServerProfile.SetState(profile.name, state, gameId);
			if (state == ServerProfile.OnlineState.LOBBY)
			{
				profile.LocalData().joinedLobby = true;
			}
			else if (state == ServerProfile.OnlineState.GAME)
			{
				profile.LocalData().joinedGame = true;
			}
			else if (state == ServerProfile.OnlineState.SPECTATE)
			{
				profile.LocalData().joinedSpectate = true;
			}
			_UpdateAndNotifyFriends(profile, serverProfile);
		}

		/// <summary>
		/// Builds the update once and relays it to each friend in the lobby through that friend's
		/// server, addressed by the friend's profile id. Errors are logged and swallowed, so one
		/// failure stops the remaining sends but never reaches the caller.
		/// </summary>
		private static void _UpdateAndNotifyFriends(Profile profile, ServerProfile sp)
		{
			try
			{
				FriendUpdate message = new FriendUpdate(new Person(profile, sp));
				List<Person> friends = GetFriends(profile);
				foreach (Person item in friends)
				{
					if (item.IsOnline() && item.onlineState.Value.IsLobby())
					{
						ServerProfile serverProfile = item.serverProfile;
						string serverId = serverProfile.ServerId();
						Server server = Server.Find(serverId);
						RelayService.Post(server, message, item.profile.Id());
					}
				}
				// Only a profile that is in the lobby gets its three lists refreshed.
				if (sp != null && sp.GetOnlineState().IsLobby())
				{
					MessageCenter.Post(new platform.message.friend.GetFriends(profile), profile);
					MessageCenter.Post(new platform.message.friend.GetFriendRequests(profile), profile);
					MessageCenter.Post(new platform.message.friend.GetBlockedPersons(profile), profile);
				}
			}
			catch (Exception ex)
			{
				LogUtil.game.Error(ex.Message, ex);
			}
		}

		private static List<string> ToUsernameList(User[] users)
		{
			List<string> list = new List<string>();
			User[] array = users;
			foreach (User user in array)
			{
				// Users with no matching profile are left out of the result.
				Profile profile = Profile.FindByUserUuid(user.GetId());
				if (profile != null)
				{
					list.Add(profile.name);
				}
			}
			return list;
		}

		private static List<Person> ToPersonList(User[] users)
		{
			List<Person> list = new List<Person>();
			User[] array = users;
			foreach (User user in array)
			{
				Profile profile = Profile.FindByUserUuid(user.GetId());
				if (profile != null)
				{
					// Pairs each profile with its presence row for the friends list.
					ServerProfile item = ServerProfile.FindForFriendsList(profile.name);
					list.Add(new Person(profile, item));
				}
			}
			return list;
		}

		private static List<Request> ToPersonRequestList(FriendRequest[] friendRequests)
		{
			List<Request> list = new List<Request>();
			foreach (FriendRequest friendRequest in friendRequests)
			{
				list.Add(CreateRequest(friendRequest));
			}
			return list;
		}

		/// <summary>
		/// Resolves both ends of the request to profiles and presence. A missing profile throws an
		/// ArgumentException, which ToPersonRequestList and SendFriendRequestUpdate pass on to
		/// their callers.
		/// </summary>
		private static Request CreateRequest(FriendRequest friendRequest)
		{
			Profile profile = Profile.FindByUserUuid(friendRequest.GetRequestingUserId());
			if (profile == null)
			{
				throw new ArgumentException("Trying to create a friend request from non existing user: " + friendRequest.GetRequestingUserId());
			}
			Profile profile2 = Profile.FindByUserUuid(friendRequest.GetTargetUserId());
			if (profile2 == null)
			{
				throw new ArgumentException("Trying to create a friend request to non existing user: " + friendRequest.GetTargetUserId());
			}
			ServerProfile fromServerProfile = ServerProfile.FindForFriendsList(profile.name);
			Person from = new Person(profile, fromServerProfile);
			ServerProfile toServerProfile = ServerProfile.FindForFriendsList(profile2.name);
			Person to = new Person(profile2, toServerProfile);
			return new Request(from, to, friendRequest);
		}
	}
}
