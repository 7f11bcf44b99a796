/*
 * Keeps friendships, friend requests and ignores as rows in the store, with no state of its own
 * beyond two shared data access objects. A friendship is an accepted request row in either
 * direction, so every pairwise lookup goes through Between, which matches both orderings of the
 * two users. Requests change status only out of PENDING, through Answer; ignores are one-way rows
 * keyed by the blocking and target users. The user names given are what the user id columns hold.
 */
using System.Collections.Generic;
using javax.persistence;
using platform.model.entity;

namespace platform.service.friend
{
    /// <summary>
    /// The friend and friend request repositories over the server's store: requests are rows of
    /// friend_requests (an accepted one is a friendship), ignores are rows of friend_blocks.
    /// </summary>
    public class FriendStore : FriendRepository, FriendRequestRepository
    {
        private static readonly Dao<FriendRequest, string> requests = new Dao<FriendRequest, string>();
        private static readonly Dao<FriendBlock, string> blocks = new Dao<FriendBlock, string>();

        /// <summary>The requests between the two users, either way, with the given status.</summary>
        private static Query<FriendRequest> Between(string user1, string user2, FriendRequest.Status status)
        {
            return requests.Query().Where(r => Sql.Eq(r["status"], status)
                && ((Sql.Eq(r["requestingUserId"], user1) && Sql.Eq(r["targetUserId"], user2))
                    || (Sql.Eq(r["requestingUserId"], user2) && Sql.Eq(r["targetUserId"], user1))));
        }

        /// <summary>
        /// A request still pending between the two, or their friendship, is answered instead of a
        /// new request.
        /// </summary>
        public FriendRequest CreateRequest(string senderUserName, string recipientUserName)
        {
            // Pending matches are listed before accepted ones, so open[0] is a pending request
            // when there is one; a pending request the recipient sent to the sender is returned
            // too, unchanged.
            List<FriendRequest> open = Between(senderUserName, recipientUserName, FriendRequest.Status.PENDING).GetResultList();
            open.AddRange(Between(senderUserName, recipientUserName, FriendRequest.Status.ACCEPTED).GetResultList());
            // Only when the pair has neither is a new request saved and returned.
            return open.Count > 0 ? open[0] : requests.Save(new FriendRequest(senderUserName, recipientUserName));
        }

        public FriendRequest AcceptRequest(string requestUuid)
        {
            return Answer(requestUuid, FriendRequest.Status.ACCEPTED);
        }

        public FriendRequest DeclineRequest(string requestUuid)
        {
            return Answer(requestUuid, FriendRequest.Status.DECLINED);
        }

        public FriendRequest CancelRequest(string requestUuid)
        {
            return Answer(requestUuid, FriendRequest.Status.CANCELED);
        }

        /// <summary>Null when no pending request has that id.</summary>
        private static FriendRequest Answer(string requestUuid, FriendRequest.Status status)
        {
            FriendRequest request = requests.FindById(requestUuid);
            // A request already accepted, declined or canceled is left as it is, so answering
            // twice yields null the second time.
            if (request == null || request.GetStatus() != FriendRequest.Status.PENDING)
            {
                return null;
            }
            request.SetStatus(status);
            return requests.Save(request);
        }

        public FriendRequest[] GetPendingRequestsForUser(string userName)
        {
            return requests.Query().Where(r => Sql.Eq(r["targetUserId"], userName) && Sql.Eq(r["status"], FriendRequest.Status.PENDING)).GetResultList().ToArray();
        }

        public FriendRequest[] GetPendingSentRequestsForUser(string userName)
        {
            return requests.Query().Where(r => Sql.Eq(r["requestingUserId"], userName) && Sql.Eq(r["status"], FriendRequest.Status.PENDING)).GetResultList().ToArray();
        }

        public User[] GetFriendsForUser(string userName)
        {
            List<User> friends = new List<User>();
            foreach (FriendRequest request in requests.Query().Where(r => Sql.Eq(r["status"], FriendRequest.Status.ACCEPTED)
                && (Sql.Eq(r["requestingUserId"], userName) || Sql.Eq(r["targetUserId"], userName))).GetResultList())
            {
                // The friend is whichever side is not the user: a request from A to B yields A
                // when listing B's friends and B when listing A's.
                friends.Add(new User(request.GetRequestingUserId() == userName ? request.GetTargetUserId() : request.GetRequestingUserId()));
            }
            return friends.ToArray();
        }

        public void RemoveFriend(string friend1UserName, string friend2UserName)
        {
            // Deletes accepted rows in both directions; pending requests between the two are left
            // in place.
            Between(friend1UserName, friend2UserName, FriendRequest.Status.ACCEPTED).Delete();
        }

        public bool HasBlocked(string blockingUserName, string targetUserName)
        {
            // True when at least one row matches the pair in that direction only; B ignoring A
            // says nothing about A ignoring B.
            return Blocks(blockingUserName, targetUserName).Count() != 0;
        }

        public void Block(string blockingUserName, string targetUserName)
        {
            blocks.Save(new FriendBlock(blockingUserName, targetUserName));
        }

        public void Unblock(string blockingUserName, string targetUserName)
        {
            // Deleting with no matching row changes nothing.
            Blocks(blockingUserName, targetUserName).Delete();
        }

        public User[] GetBlockedUsersForUser(string userName)
        {
            // Only the target ids are read, each wrapped in a User.
            return blocks.Query().Where(r => Sql.Eq(r["blockingUserId"], userName)).Select(r => new User(r.Str("targetUserId"))).ToArray();
        }

        private static Query<FriendBlock> Blocks(string blockingUserName, string targetUserName)
        {
            return blocks.Query().Where(r => Sql.Eq(r["blockingUserId"], blockingUserName) && Sql.Eq(r["targetUserId"], targetUserName));
        }
    }
}
