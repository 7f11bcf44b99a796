/*
 * Runs the admin chat command that challenges an online player. It checks the argument count, the
 * target, a self-challenge and the sender's deck in that order, and the first check that fails
 * answers with a failure. Only when all of them pass is the challenge handed to ChallengeService.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.deck;
using platform.service;

namespace platform.cli.admin
{
    /// <summary>
    /// Challenges an online player with one of the admin's decks, optionally under extra setup
    /// code, to try out game setups.
    /// </summary>
    public class ChallengeCommand : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // The username and deck are both required, and with exactly two words the setup code
            // is null.
            if (args.Count < 2)
            {
                return new CliResponse(false, Usage());
            }
            // The username, the deck and the setup code are read from argsUnchanged, while args is
            // used only for counting.
            var target = UserRegistry.ProfileByName(argsUnchanged[0]);
            if (target == null)
            {
                return new CliResponse(false, "No such user online.");
            }
            if (target.Equals(sender))
            {
                return new CliResponse(false, "You can't challenge yourself.");
            }
            var deck = argsUnchanged[1];
            if (!DeckEntity.Exists(sender, deck))
            {
                return new CliResponse(false, "You have no deck named " + deck + ".");
            }
            // Everything after the deck is passed on as the game's setup code.
            var setupCode = args.Count > 2 ? GetRemainingAsOne(argsUnchanged, 2) : null;
            ChallengeService.CreateChallenge(sender, target, deck, setupCode, null);
            return new CliResponse(true, "Challenged " + target.name + ".");
        }

        public override string GetAction()
        {
            return "challenge";
        }

        /// <summary>
        /// This usage text is also the reply sent when too few arguments are given.
        /// </summary>
        public override string Usage()
        {
            return "/challenge <username> <deck> [setup code]";
        }

        public override string Description()
        {
            return "Challenges an online user with one of your decks, with optional setup code.";
        }
    }
}
