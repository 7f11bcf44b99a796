using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.account;

namespace platform.cli.admin
{
    /// <summary>
    /// Sets the password of the system account, creating the account on first use; the password
    /// is the one to type at sign-in.
    /// </summary>
    public class ResetSystemPasswordCommand : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 1)
            {
                return new CliResponse(false, Usage());
            }
            AccountEntity.SetSystemPassword(ClientPasswordHash(argsUnchanged[0]));
            return new CliResponse(true, "Set a new password for the system account.");
        }

        public override string GetAction()
        {
            return "resetSystemPassword";
        }

        public override string Usage()
        {
            return "/resetSystemPassword <new password>";
        }

        public override string Description()
        {
            return "Sets the password of the system account.";
        }
    }
}
