/*
 * Moderator command that clears a user's mute by calling ModeratorService.Unmute on the profile
 * found by name.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service.moderator;
using java.util;

namespace platform.cli.moderator
{
    public class Unmute : ModeratorCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Exactly one argument, the username.
            if (args.Count != 1)
            {
                return new CliResponse(false, GetAction() + " takes <username> as argument, ");
            }
            var username = JavaLists.Get(args, 0);

            var profile = Profile.FindByName(username);
            // When a profile is found, it is unmuted and success is reported; otherwise the
            // command fails with "No such username.".
            if (profile != null)
            {
                ModeratorService.Unmute(profile);
                return new CliResponse(true, "Unmuted " + username + ".");
            }
            return new CliResponse(false, "No such username.");
        }

        public override string GetAction()
        {
            return "unmute";
        }

        public override string Usage()
        {
            return "/unmute <username>";
        }

        public override string Description()
        {
            return "Unmutes a user.";
        }
    }
}
