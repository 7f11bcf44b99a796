/*
 * Handles the admin command "campaign" and checks, in this order, that the server runs a campaign,
 * that exactly two arguments came and that the user exists. It then sends "status" to the campaign
 * service's Describe and "win" to its Win, both keyed by the user's profile id. A
 * CampaignException from either call becomes a failed response with its message, while any other
 * exception passes on to the caller.
 */
using System.Collections.Generic;
using CallersBane.Server.Campaign;
using platform.message.campaign;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli.admin
{
    /// <summary>
    /// Admin front end for the campaign: shows a user's road, or wins its current battle for him.
    /// Campaign rule breaches come back as a failed response.
    /// </summary>
    public class CampaignCommand : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            CampaignService service = CampaignMessage.Service();
            if (service == null)
            {
                return new CliResponse(false, "There is no campaign on this server.");
            }
            // Unlike the give commands, the keyword comes first in args and the username second in
            // argsUnchanged. Any other count, such as a missing username, shows the usage.
            if (args.Count != 2)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[1]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            int profileId = profile.Id().Value;
            try
            {
                // The keyword must match "status" or "win" exactly, and any other word falls
                // through to the usage text.
                switch (args[0])
                {
                    case "status":
                        return new CliResponse(true, profile.name + ": " + service.Describe(profileId));
                    case "win":
                        service.Win(profileId);
                        return new CliResponse(true, profile.name + " wins the current campaign battle.");
                    default:
                        return new CliResponse(false, Usage());
                }
            }
            catch (CampaignException e)
            {
                return new CliResponse(false, e.Message);
            }
        }

        public override string GetAction()
        {
            return "campaign";
        }

        public override string Usage()
        {
            return "/campaign status <username> | /campaign win <username>";
        }

        public override string Description()
        {
            return "Shows a user's campaign road, or wins its current battle.";
        }
    }
}
