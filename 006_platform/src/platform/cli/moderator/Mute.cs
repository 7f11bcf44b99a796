/*
 * Moderator command that mutes a user for a given or default time by calling ModeratorService.Mute
 * with false as the last argument. Restrict makes the same call with true.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service.moderator;
using platform.util;
using java.lang;
using java.util;

namespace platform.cli.moderator
{
    public class Mute : ModeratorCliCommand
    {
        /// <summary>
        /// Default length in milliseconds: 120,000 ms is 2 minutes, the default the usage text
        /// gives.
        /// </summary>
        public const long DEFAULT_MUTE_TIME = 120000;

        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // One or two arguments: username and an optional duration.
            if (args.Count != 1 && args.Count != 2)
            {
                return new CliResponse(false, GetAction() + " takes <username> [duration] as arguments");
            }
            var username = JavaLists.Get(args, 0);
            // The name arrives lowercased from Cli before this lookup.
            var profile = Profile.FindByName(username);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            try
            {
                // A second argument such as "12m" goes through CliTimeToMs. A
                // NumberFormatException thrown there is caught below and reported as an unparsable
                // duration.
                var time = args.Count == 2 ? Time.CliTimeToMs(JavaLists.Get(args, 1)) : DEFAULT_MUTE_TIME;
                ModeratorService.Mute(profile, time, false);
                return new CliResponse(true, "Muted " + username + ".");
            }
            catch (NumberFormatException)
            {
                return new CliResponse(false, "Could not parse duration.");
            }
        }

        public override string GetAction()
        {
            return "mute";
        }

        public override string Usage()
        {
            return "/mute <username> [duration]  duration is in min e.g. '12m'. Max time is 7 days, default 2 minutes.";
        }

        public override string Description()
        {
            return "Mutes a user for a period of time.";
        }
    }
}
