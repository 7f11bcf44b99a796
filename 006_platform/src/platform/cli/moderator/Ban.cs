/*
 * Moderator command that bans a user from a named room for a time. It checks that the user and the
 * room exist, takes the optional duration through Time.CliTimeToMs or falls back to the default,
 * and passes the ban to ModeratorService.Ban.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service;
using platform.service.moderator;
using platform.util;
using java.lang;
using java.util;

namespace platform.cli.moderator
{
    public class Ban : ModeratorCliCommand
    {
        /// <summary>
        /// Default length in milliseconds: 1,800,000 ms is 30 minutes, the default the usage text
        /// gives.
        /// </summary>
        public const long DEFAULT_BAN_TIME = 1800000;

        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Two or three arguments: username, room, and an optional duration.
            if (args.Count != 2 && args.Count != 3)
            {
                return new CliResponse(false, GetAction() + " takes <username> <room> [duration] as arguments");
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
            try
            {
                // A third argument such as "1h" goes through CliTimeToMs. A NumberFormatException
                // thrown there is caught below and reported as an unparsable duration.
                var time = args.Count == 3 ? Time.CliTimeToMs(JavaLists.Get(args, 2)) : DEFAULT_BAN_TIME;
                ModeratorService.Ban(profile, room, time);
                // The echo uses the stored room.name from the lookup, not the typed text.
                return new CliResponse(true, "Banned " + username + " from " + room.name + ".");
            }
            catch (NumberFormatException)
            {
                return new CliResponse(false, "Could not parse duration.");
            }
        }

        public override string GetAction()
        {
            return "ban";
        }

        public override string Usage()
        {
            return
                "/ban <username> <room> [duration]  duration is in min, hours or days e.g. '12m', '1h' or '4d'. Max time is 7 days, default 30 minutes.";
        }

        public override string Description()
        {
            return "Bans a user for a period of time.";
        }
    }
}
