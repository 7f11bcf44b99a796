/*
 * Debug command that deals 10 damage to each idol on the opponent's board in the sender's current
 * game. Only admins in prod-test or dev mode can use it, from any location.
 */
using System.Collections.Generic;
using battle;
using platform.message.chat;
using platform.model.entity;
using platform.service;
using java.lang;

namespace platform.cli.debug
{
    public class WinCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Any argument at all is rejected.
            if (args.Count != 0)
            {
                return new CliResponse(false, GetAction() + " takes no arguments.");
            }

            // A null result from the game registry ends the command with a failed response.
            var game = GameRegistry.GameFor(sender);
            if (game == null)
            {
                return new CliResponse(false, "You must be in a game.");
            }
            // The opponent is resolved from the game and the sender; each of its idols takes 10
            // damage, with null as the second Damage argument.
            foreach (var idol in GameUtil.OpponentFor(game, sender).board.Idols)
            {
                idol.Damage(10, null);
            }
            // With a null response, Cli writes no mod-log entry and passes null back to its
            // caller.
            return null;
        }

        public override bool RespondsTo(string action)
        {
            // Matches "win" or "w" regardless of case.
            return JString.EqualsIgnoreCase(action, GetAction()) || JString.EqualsIgnoreCase(action, "w");
        }

        public override string GetAction()
        {
            return "win";
        }

        public override string Usage()
        {
            return "/win";
        }

        public override string Description()
        {
            return "Wins the game.";
        }

        public override bool UsableBy(Profile.AdminRole adminRole)
        {
            // Limited to admins, and only while prod-test or dev mode is on.
            return adminRole == Profile.AdminRole.Admin && (Config.IsProdTestMode() || Config.IsDevMode());
        }

        public override bool UsableInLocation(Cli.UserLocation location)
        {
            return true;
        }
    }
}
