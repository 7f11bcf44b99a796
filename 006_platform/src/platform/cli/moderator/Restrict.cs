/*
 * Moderator command that restricts a user. It follows Mute's flow but calls ModeratorService.Mute
 * with true as the last argument and has a longer default.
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
    public class Restrict : ModeratorCliCommand
    {
        /// <summary>
        /// Default length in milliseconds: 14,400,000 ms is 4 hours, the default the usage text
        /// gives.
        /// </summary>
        public const long DEFAULT_RESTRICT_TIME = 14400000;

        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // One or two arguments: username and an optional duration.
            if (args.Count != 1 && args.Count != 2)
            {
                return new CliResponse(false, GetAction() + " takes <username> [duration] as arguments");
            }
            var username = JavaLists.Get(args, 0);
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
                var time = args.Count == 2 ? Time.CliTimeToMs(JavaLists.Get(args, 1)) : DEFAULT_RESTRICT_TIME;
                // The true third argument is the only difference between this call and the one
                // Mute makes.
                ModeratorService.Mute(profile, time, true);
                return new CliResponse(true, "Restricted " + username + ".");
            }
            catch (NumberFormatException)
            {
                return new CliResponse(false, "Could not parse duration.");
            }
        }

        public override string GetAction()
        {
            return "restrict";
        }

        public override string Usage()
        {
            return "/restrict <username> [duration]  duration is in min e.g. '12m'. Default is 4 hours.";
        }

        public override string Description()
        {
            return "Restricts a user for a period of time.";
        }
    }
}
