using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli.all
{
    /// <summary>
    /// Sends a private message; to a user who is offline it is delivered when he logs in.
    /// </summary>
    public class WhisperCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count < 2)
            {
                return new CliResponse(false, GetAction() + " takes <username> <message> as arguments.");
            }
            // A whisper sent live answers with its own echo, so only the other outcomes get a
            // response here.
            var status = Whisper.DoWhisper(sender, argsUnchanged[0], GetRemainingAsOne(argsUnchanged, 1));
            return status == null ? null : new CliResponse(false, status);
        }

        public override string GetAction()
        {
            return "whisper";
        }

        public override string Usage()
        {
            return "/whisper <username> <message>";
        }

        public override string Description()
        {
            return "Sends a private message to a user.";
        }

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
