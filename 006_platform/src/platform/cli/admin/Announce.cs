using System.Collections.Generic;
using platform.message.chat;
using platform.message.server;
using platform.model.entity;
using platform.service.relay;

namespace platform.cli.admin
{
    /// <summary>
    /// Sends an announcement to everyone online, on every game and lobby server.
    /// </summary>
    public class Announce : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Taken from argsUnchanged so the announcement keeps the case the admin typed.
            var text = GetRemainingAsOne(argsUnchanged, 0);
            // Whitespace-only text gets the usage line and is never sent.
            if (text.Trim().Length == 0)
            {
                return new CliResponse(false, Usage());
            }
            RelayService.PostToGameAndLobbies(new AnnounceMessage(text));
            return new CliResponse(true, "Announced: " + text);
        }

        public override string GetAction()
        {
            return "announce";
        }

        public override string Usage()
        {
            return "/announce <message>";
        }

        public override string Description()
        {
            return "Sends a message to every user online.";
        }
    }
}
