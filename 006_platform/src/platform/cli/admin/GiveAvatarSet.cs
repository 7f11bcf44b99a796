/*
 * Handles "giveAvatarSet": it parses the second argument as a member name of the
 * AvatarTypeEntity.Set enum. It then walks all avatar parts, skipping those of other sets and
 * those of type COMMON, and unlocks each remaining part the user lacks, counting the new unlocks
 * for the reply.
 */
using System;
using System.Collections.Generic;
using platform.message.chat;
using platform.model.entity;
using platform.model.entity.avatar;

namespace platform.cli.admin
{
    /// <summary>
    /// Unlocks every part of one avatar set for a user, common parts aside, which need no unlock.
    /// </summary>
    public class GiveAvatarSet : AdminCliCommand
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
            AvatarTypeEntity.Set set;
            // Enum.TryParse ignores case here and also accepts a plain number that may match no
            // member. IsDefined rejects such a number, e.g. "99" when no member has that value.
            if (!Enum.TryParse(args[1], true, out set) || !Enum.IsDefined(typeof(AvatarTypeEntity.Set), set))
            {
                return new CliResponse(false, "No such avatar set: " + argsUnchanged[1]);
            }
            int unlocked = 0;
            foreach (var part in AvatarTypeEntity.All())
            {
                if (part.set != set || part.type == AvatarTypeEntity.Type.COMMON)
                {
                    continue;
                }
                if (!AvatarUnlockEntity.HasUnlocked(profile, part))
                {
                    AvatarUnlockEntity.Unlock(profile, part);
                    unlocked++;
                }
            }
            return new CliResponse(true, "Unlocked " + unlocked + " part(s) of " + set + " for " + profile.name + ".");
        }

        public override string GetAction()
        {
            return "giveAvatarSet";
        }

        public override string Usage()
        {
            // The usage lists the set names from the enum itself, so it shows the same names
            // TryParse accepts.
            return "/giveAvatarSet <username> <" + string.Join("|", Enum.GetNames(typeof(AvatarTypeEntity.Set))) + ">";
        }

        public override string Description()
        {
            return "Unlocks a whole avatar set for a user.";
        }
    }
}
