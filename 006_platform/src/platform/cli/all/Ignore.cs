/*
 * Manages the sender's ignore list with add, remove and list subcommands. Add and remove look the
 * named profile up, refuse targets at Moderator level or above, and pass a block or unblock
 * message to the message center. They then dispatch a GetBlockedPersons message built for the
 * looked-up profile. List reads the blocked entries from the friend service and prints each on its
 * own line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using java.lang;
using java.util;
using platform.message.chat;
using platform.message.friend;
using platform.model.entity;
using platform.service;
using platform.service.friend;

namespace platform.cli.all
{

    public class Ignore : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count < 1)
            {
                // With no subcommand, the usage hint is returned.
                return NoSuchSubaction();
            }
            var arg = JString.ToLowerCase(JavaLists.Get(args, 0));

            if (arg.Equals("add") || arg.Equals("a") || arg.Equals("remove") || arg.Equals("r"))
            {
                if (args.Count < 2)
                {
                    // Add and remove need a second argument naming the user.
                    return new CliResponse(false, GetAction() + " " + arg + " takes <username> as argument.");
                }
                var username = JavaLists.Get(args, 1);
                // The lookup uses Profile.FindByName rather than the online registry that
                // FriendCommand uses. A missing profile fails with "No such user found.".
                var profileOrNull = Profile.FindByName(username);
                if (profileOrNull == null)
                {
                    return new CliResponse(false, "No such user found.");
                }
                // This check runs before the add/remove split, so a moderator-level profile can be
                // neither added nor removed through this command.
                if (profileOrNull.adminRole.IsAtLeast(Profile.AdminRole.Moderator))
                {
                    return new CliResponse(false, "You can't ignore moderators.");
                }
                // As in FriendCommand, the first letter selects the branch, so "add" and "a" both
                // land here.
                if (arg.StartsWith("a", StringComparison.Ordinal))
                {
                    var blockMsg = new BlockPerson(username);
                    blockMsg.Init();
                    MessageCenter.Receive(blockMsg);
                    // The GetBlockedPersons message is dispatched only after the block message has
                    // gone to the message center.
                    SendNewBlockedList(profileOrNull);
                    return new CliResponse(true, "Ignoring user: " + username + ".");
                }
                if (arg.StartsWith("r", StringComparison.Ordinal))
                {
                    var unblockMsg = new UnblockPerson(username);
                    unblockMsg.Init();
                    MessageCenter.Receive(unblockMsg);
                    // The remove path follows the same two-message order as add.
                    SendNewBlockedList(profileOrNull);
                    return new CliResponse(true, "No longer ignoring user: " + username + ".");
                }
            }
            else if (arg.Equals("list") || arg.Equals("l"))
            {
                // An empty result returns the "not currently ignoring" message instead of an empty
                // list.
                var blocked = FriendService.GetBlockedPersons(sender);
                if (blocked.Count == 0)
                {
                    return new CliResponse(false, "You are not currently ignoring any users.");
                }
                var response = new StringBuilder();
                response.Append("Ignore list:");
                foreach (var ignored in blocked)
                {
                    // Each entry is appended in its string form after a newline-and-dash prefix.
                    response.Append("\n- ").Append(ignored);
                }
                return new CliResponse(false, response.ToString());
            }

            return NoSuchSubaction();
        }

        /// <summary>Forces a profile's client to refresh it's blocked list.</summary>
        private void SendNewBlockedList(Profile userProfile)
        {
            var getBlocked = new GetBlockedPersons(userProfile);
            getBlocked.Init();
            MessageCenter.Receive(getBlocked);
        }

        private CliResponse NoSuchSubaction()
        {
            return new CliResponse(false, GetAction() + " takes {add|remove|list} as argument.");
        }

        public override string GetAction()
        {
            return "ignore";
        }

        public override string Usage()
        {
            return "/ignore {add|remove|list} [username]. Shorthand: /i a, /i r, /i l)";
        }

        public override string Description()
        {
            return "Manages your ignore list (hides chat, challenges and trade requests).";
        }

        public override bool RespondsTo(string action)
        {
            // Answers only to "ignore" and "i".
            return action.Equals(GetAction()) || action.Equals("i");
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
