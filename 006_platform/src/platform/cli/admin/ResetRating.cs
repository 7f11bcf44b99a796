/*
 * Handles "resetRating": it loads or creates the user's ProfileData, resets its rating, recomputes
 * it with UpdateRating and saves the record.
 */
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;

namespace platform.cli.admin
{
    /// <summary>
    /// Puts a user's ratings back to where a new player starts.
    /// </summary>
    public class ResetRating : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count != 1)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            // Because of FindOrCreate, a user with no profile data yet gets a new record rather
            // than a failure.
            var data = ProfileData.FindOrCreate(profile);
            data.ResetRating();
            data.UpdateRating();
            // Nothing is saved until both calls on data have run, so Save stores the reset and the
            // recomputed values together.
            data.Save();
            return new CliResponse(true, "Reset the rating of " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "resetRating";
        }

        public override string Usage()
        {
            return "/resetRating <username>";
        }

        public override string Description()
        {
            return "Resets the ratings of a user.";
        }
    }
}
