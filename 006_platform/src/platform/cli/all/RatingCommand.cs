/*
 * Handles "rating": with no argument it reports on the sender, and with one it looks up that user
 * ignoring case. If RatingService.GetRankFor finds the user's ProfileData unranked, the reply
 * gives the wins still needed. Otherwise it gives the value of CalculateRankedRating and the
 * user's place from ProfileData.GetRanking.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.service;

namespace platform.cli.all
{
    /// <summary>
    /// Tells the ranked rating and ranking of the sender or of a named user.
    /// </summary>
    public class RatingCommand : AbstractCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            // Two or more words fail with the argument hint, while none means the sender.
            if (args.Count > 1)
            {
                return new CliResponse(false, GetAction() + " takes [username] as argument.");
            }
            var profile = args.Count == 0 ? sender : Profile.FindByNameIgnoreCase(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such user found.");
            }
            // FindOrCreate gives a user with no profile data a fresh record instead of a failure.
            var data = ProfileData.FindOrCreate(profile);
            // A rank of -1 means too few ranked wins to be ranked yet.
            if (RatingService.GetRankFor(data) < 0)
            {
                return new CliResponse(true, profile.name + " is not ranked yet: "
                    + RatingService.GetWinsNeededForRank(data) + " more ranked win(s) needed.");
            }
            // The rating and the ranking come from separate calls, the first on the profile data
            // and the second on the profile.
            return new CliResponse(true, profile.name + " has a rating of " + data.CalculateRankedRating()
                + " and is ranked #" + ProfileData.GetRanking(profile) + ".");
        }

        public override string GetAction()
        {
            return "rating";
        }

        public override string Usage()
        {
            return "/rating [username]";
        }

        public override string Description()
        {
            return "Shows the ranked rating of you or another user.";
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
