using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service;

namespace platform.cli.admin
{
    /// <summary>
    /// Makes a user a moderator, or a plain user again. Admins and system profiles keep their
    /// role.
    /// </summary>
    public class SetModerator : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 2)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            bool on = ParseBoolean(args[1]);
            if (profile.adminRole == Profile.AdminRole.Admin || profile.adminRole == Profile.AdminRole.System)
            {
                return new CliResponse(false, "The role of " + profile.name + " can't be changed.");
            }
            var role = on ? Profile.AdminRole.Moderator : Profile.AdminRole.None;
            profile.adminRole = role;
            profile.Save();
            // A signed-in user holds his own copy of the profile, which is changed too so the
            // role applies at once.
            var online = UserRegistry.ProfileByName(profile.name);
            if (online != null)
            {
                online.adminRole = role;
            }
            return new CliResponse(true, profile.name + (on ? " is now a moderator." : " is no longer a moderator."));
        }

        public override string GetAction()
        {
            return "setModerator";
        }

        public override string Usage()
        {
            return "/setModerator <username> 0|1";
        }

        public override string Description()
        {
            return "Makes a user a moderator (1) or takes the role away (0).";
        }
    }
}
