/*
 * Handles "resetPassword": the new password, taken from argsUnchanged, is passed through
 * ClientPasswordHash and the result is stored with AccountEntity.SetPassword. A false return from
 * that call is reported as the user having no account.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.account;

namespace platform.cli.admin
{
    /// <summary>
    /// Sets a new password for a user's account; the password is the one to type at sign-in.
    /// </summary>
    public class ResetPasswordCommand : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Exactly two arguments are required, so a password with spaces counts as more
            // arguments and shows the usage.
            if (args.Count != 2)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            if (!AccountEntity.SetPassword(profile, ClientPasswordHash(argsUnchanged[1])))
            {
                return new CliResponse(false, profile.name + " has no account.");
            }
            // The reply names the user but does not echo the password.
            return new CliResponse(true, "Set a new password for " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "resetPassword";
        }

        public override string Usage()
        {
            return "/resetPassword <username> <new password>";
        }

        public override string Description()
        {
            return "Sets a new password for a user.";
        }
    }
}
