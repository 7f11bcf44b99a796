using System.Collections.Generic;
using platform.message.chat;
using platform.message.spectate;
using platform.model.entity;
using platform.service;

namespace platform.cli.all
{
    /// <summary>
    /// Watches the game a user is playing; the answer is the redirect to its game server, or a
    /// fail when there is no game to watch.
    /// </summary>
    public class SpectateCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 1)
            {
                return new CliResponse(false, GetAction() + " takes <username> as argument.");
            }
            // Handled as the spectate request the client sends, so its reply reaches the sender.
            var request = new SpectateUserRequest(argsUnchanged[0]);
            request.Init();
            MessageCenter.Receive(request);
            return null;
        }

        public override string GetAction()
        {
            return "spectate";
        }

        public override string Usage()
        {
            return "/spectate <username>";
        }

        public override string Description()
        {
            return "Watches the game a user is playing.";
        }

        public override bool UsableBy(Profile.AdminRole adminRole)
        {
            return true;
        }
    }
}
