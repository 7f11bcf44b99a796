/*
 * Handles "mods" for any role and in any location: it collects the profile names of the server
 * profiles returned by ServerProfile.FindModerators and joins them with commas. When that list is
 * empty, it says no moderators are online.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli.all
{
    /// <summary>
    /// Lists the moderators and admins who are online.
    /// </summary>
    public class ModsCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            var names = new List<string>();
            foreach (var serverProfile in ServerProfile.FindModerators())
            {
                names.Add(serverProfile.ProfileName());
            }
            // An empty list is still answered as a success, not a failure.
            if (names.Count == 0)
            {
                return new CliResponse(true, "No moderators are online.");
            }
            return new CliResponse(true, "Moderators online: " + string.Join(", ", names));
        }

        public override string GetAction()
        {
            return "mods";
        }

        public override string Usage()
        {
            return "/mods";
        }

        public override string Description()
        {
            return "Lists the moderators that are online.";
        }

        /// <summary>
        /// This override and UsableInLocation both return true, so neither role nor location limits
        /// the command.
        /// </summary>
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
