/*
 * Null-object command that Cli.FindCommand returns when nothing matches: it answers to no action,
 * allows every role and location, and its Handle always fails with "No such action".
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli
{
    public class NoSuchCommand : CliCommand
    {
        public CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            return new CliResponse(false, "No such action");
        }

        public bool RespondsTo(string action)
        {
            // Because this is false, FindCommand's scan can never pick this command by its action
            // name.
            return false;
        }

        public string GetAction()
        {
            return "NoSuchAction";
        }

        public string Usage()
        {
            return GetAction();
        }

        public string Description()
        {
            return GetAction();
        }

        public bool UsableBy(Profile.AdminRole adminRole)
        {
            return true;
        }

        public bool UsableInLocation(Cli.UserLocation location)
        {
            return true;
        }
    }
}
