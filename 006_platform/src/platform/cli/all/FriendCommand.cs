/*
 * Handles the friend command's add, remove and list subcommands. Add and remove require the named
 * user to be online in the user registry. They then build a friend message, initialise it, pass it
 * to the message center and report success at once. List reads the sender's friends from the
 * friend service and builds one colour-tagged line per friend, sorted ordinally.
 */
using System;
using System.Collections.Generic;
using System.Text;
using java.lang;
using java.util;
using org.apache.commons.lang3;
using platform.message.chat;
using platform.message.friend;
using platform.model.entity;
using platform.service;

namespace platform.cli.all
{
    public class FriendCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // With no subcommand, the usage hint is returned.
            if (args.Count < 1)
            {
                return NoSuchSubaction();
            }
            // Args reach here already lowercased by Cli, so on that path this extra lowercasing
            // changes nothing.
            var arg = JString.ToLowerCase(JavaLists.Get(args, 0));
            // Both full words and one-letter forms are accepted. The branches below tell add from
            // remove by first letter, which works because "add"/"a" start with a and "remove"/"r"
            // with r.
            if (arg.Equals("add") || arg.Equals("a") || arg.Equals("remove") || arg.Equals("r"))
            {
                if (args.Count < 2)
                {
                    return new CliResponse(false, GetAction() + " " + arg + " takes <username> as argument.");
                }
                // The name comes from the lowercased args, so the message carries it in lowercase
                // whatever case was typed.
                var username = JavaLists.Get(args, 1);
                // The target must be online in UserRegistry, unlike Ignore, which looks the
                // profile up with Profile.FindByName.
                if (UserRegistry.ProfileByName(username) == null)
                {
                    return new CliResponse(false, "No such user online.");
                }
                if (arg.StartsWith("a", StringComparison.Ordinal))
                {
                    var friendMsg = new SendFriendRequest(username);
                    friendMsg.Init();
                    MessageCenter.Receive(friendMsg);
                    // Success is reported as soon as the message is handed over; the outcome of
                    // the message is not checked here.
                    return new CliResponse(true, "Requesting friend: " + username + ".");
                }
                if (arg.StartsWith("r", StringComparison.Ordinal))
                {
                    var friendMsg = new RemoveFriend(username);
                    friendMsg.Init();
                    MessageCenter.Receive(friendMsg);
                    return new CliResponse(true, "Friend removed: " + username + ".");
                }
            }
            else if (arg.Equals("list") || arg.Equals("l"))
            {
                var friends = service.friend.FriendService.GetFriends(sender);
                if (friends.Count == 0)
                {
                    // A friendless sender gets a failed response rather than an empty list.
                    return new CliResponse(false, "You do not yet have any friends.");
                }

                var friendList = new List<string>();    
                foreach (var friend in friends)
                {
                    if (!friend.IsOnline())
                    {
                        // Offline friends get a plain "[Offline]" line without colour markup.
                        friendList.Add("\n- [Offline] " + friend.profile.name);
                        continue;
                    }
                    // The location is lowercased, then its first letter is capitalised, e.g.
                    // "LOBBY" becomes "Lobby".
                    var friendLocation = StringUtils.Capitalize(JString.ToLowerCase(friend.GetLocation()));
                    // Friends on a game server get the first colour tag, all other online friends
                    // the second.
                    if (friend.onlineState.Value.OnGameServer())
                    {
                        friendList.Add(
                            "\n- <color=#eebb00>[" + friendLocation + "] " + friend.profile.name + "</color>"
                        );
                    }
                    else
                    {
                        friendList.Add(
                            "\n- <color=#99ee00>[" + friendLocation + "] " + friend.profile.name + "</color>"
                        );
                    }
                }
                // The sort compares whole lines, markup included, so lines group by prefix before
                // name. "\n- <color" sorts before "\n- [Offline]" because '<' (0x3C) is below '['
                // (0x5B). Within online friends, "#99ee00" sorts before "#eebb00" because '9' is
                // below 'e', so friends not on a game server come first.
                friendList.Sort(StringComparer.Ordinal);
                var response = new StringBuilder();
                response.Append("Friend list:");
                foreach (var friend in friendList)
                {
                    response.Append(friend);
                }
                return new CliResponse(true, response.ToString());
            }

            return NoSuchSubaction();
        }

        /// <summary>Forces a profile's client to refresh it's friends list.</summary>
        private void SendNewFriendsList(Profile userProfile)
        {
            var getFriends = new GetFriends(userProfile);
            getFriends.Init();
            MessageCenter.Receive(getFriends);
        }

        private CliResponse NoSuchSubaction()
        {
            return new CliResponse(false, GetAction() + " takes {add|remove|list} as argument.");
        }

        public override string GetAction()
        {
            return "friend";
        }

        public override string Usage()
        {
            return "/friend {add|remove|list} [username]. Shorthand: /f a, /f r, /f l)";
        }

        public override string Description()
        {
            return "Manages your friend list.";
        }

        public override bool RespondsTo(string action)
        {
            // Answers to "friend", "f" and "friends"; Cli passes the action in lowercase.
            return action.Equals(GetAction()) || action.Equals("f") || action.Equals("friends");
        }

        public override bool UsableBy(Profile.AdminRole adminRole)
        {
            return true;
        }

        public override bool UsableInLocation(Cli.UserLocation location)
        {
            return true;
        }
    }
}
