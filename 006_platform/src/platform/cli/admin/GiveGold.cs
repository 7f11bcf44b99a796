/*
 * Handles "giveGold": a signed integer amount goes to TransactionService.AddGold when zero or
 * more, and to SubGold otherwise. Afterwards a ProfileDataInfo built from the profile is posted to
 * the user.
 */
using System.Collections.Generic;
using System.Globalization;
using platform.message.chat;
using platform.message.profile;
using platform.model.entity;
using platform.service;

namespace platform.cli.admin
{
    /// <summary>
    /// Gives a user gold, or takes it with a negative amount; the user sees the new balance.
    /// </summary>
    public class GiveGold : AdminCliCommand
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
            int amount;
            if (!int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
            {
                return new CliResponse(false, "Could not parse the amount.");
            }
            // Zero goes to AddGold, so "0" succeeds and still posts the profile data.
            if (amount >= 0)
            {
                TransactionService.AddGold(profile, amount);
            }
            else
            {
                // SubGold is given the amount with its sign flipped, so "-50" subtracts 50.
                TransactionService.SubGold(profile, -amount);
            }
            MessageCenter.Post(new ProfileDataInfo(profile), profile);
            // A negative amount still reads as "Gave -50 gold", because the reply prints the
            // signed number.
            return new CliResponse(true, "Gave " + amount + " gold to " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "giveGold";
        }

        public override string Usage()
        {
            return "/giveGold <username> <amount>";
        }

        public override string Description()
        {
            return "Gives gold to a user (a negative amount takes gold).";
        }
    }
}
