/*
 * Handles "giveAvatarParts": the first argument names the user and the rest are avatar part ids,
 * or the single word "all", which hands the whole job to AvatarUnlockEntity.UnlockAll. Otherwise
 * each id is parsed and looked up into a list first. Only then are the parts unlocked one by one,
 * skipping those HasUnlocked already reports, so the reply counts only new unlocks.
 */
using System.Collections.Generic;
using System.Globalization;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.avatar;

namespace platform.cli.admin
{
    /// <summary>
    /// Unlocks avatar parts, named by id, for a user; "all" unlocks every part that needs an
    /// unlock. Parts the user has already are skipped.
    /// </summary>
    public class GiveAvatarParts : AdminCliCommand
    {
        public override CliResponse Handle(Profile sender, List<string> args, List<string> argsUnchanged)
        {
            if (args.Count < 2)
            {
                return new CliResponse(false, Usage());
            }
            var profile = FindProfile(argsUnchanged[0]);
            if (profile == null)
            {
                return new CliResponse(false, "No such username.");
            }
            // "all" counts only as the sole argument after the username. In "<user> all 3" it is
            // parsed as an id and fails with "No such avatar part: all".
            if (args.Count == 2 && args[1].Equals("all"))
            {
                AvatarUnlockEntity.UnlockAll(profile);
                return new CliResponse(true, "Unlocked all avatar parts for " + profile.name + ".");
            }
            // Every id is checked before any part is unlocked.
            var parts = new List<AvatarTypeEntity>();
            for (int i = 1; i < args.Count; i++)
            {
                int id;
                // A non-numeric argument and an unknown id both end as null, so they share one
                // error message.
                AvatarTypeEntity part = int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out id) ? AvatarTypeEntity.Find(id) : null;
                if (part == null)
                {
                    return new CliResponse(false, "No such avatar part: " + args[i]);
                }
                parts.Add(part);
            }
            int unlocked = 0;
            // If every named part is already unlocked, unlocked stays 0 and the reply still
            // reports success.
            foreach (var part in parts)
            {
                if (!AvatarUnlockEntity.HasUnlocked(profile, part))
                {
                    AvatarUnlockEntity.Unlock(profile, part);
                    unlocked++;
                }
            }
            return new CliResponse(true, "Unlocked " + unlocked + " avatar part(s) for " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "giveAvatarParts";
        }

        public override string Usage()
        {
            return "/giveAvatarParts <username> <part id> [part id ...] | /giveAvatarParts <username> all";
        }

        public override string Description()
        {
            return "Unlocks avatar parts for a user.";
        }
    }
}
