/*
 * Moderator command that lifts a user's ban from a named room through ModeratorService.Unban,
 * after checking that both the user and the room exist.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service;
using platform.service.moderator;
using java.util;

namespace platform.cli.moderator
{
    public class Unban : ModeratorCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Exactly two arguments; unlike Ban, no duration is taken.
            if (args.Count != 2)
            {
                return new CliResponse(false, GetAction() + " takes <username> <room> as arguments");
            }
            var username = JavaLists.Get(args, 0);
            var profile = Profile.FindByName(username);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            // The room name arrives lowercased from Cli before this lookup.
            var room = Room.FindByName(JavaLists.Get(args, 1));
            if (room == null)
            {
                return new CliResponse(false, "No such room name.");
            }
            ModeratorService.Unban(profile, room);
            // Success is reported once the service call returns, echoing the room's stored name.
            return new CliResponse(true, "Unbanned " + username + " from " + room.name + ".");
        }

        public override string GetAction()
        {
            return "unban";
        }

        public override string Usage()
        {
            return "/unban <username> <room>";
        }

        public override string Description()
        {
            return "Unbans a user from a room.";
        }
    }
}
