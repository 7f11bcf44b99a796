/*
 * Base for commands open to Moderator role and above; subclasses cannot override that check.
 */
using platform.model.entity;

namespace platform.cli.moderator
{
    public abstract class ModeratorCliCommand : AbstractCliCommand
    {
        public sealed override bool UsableBy(Profile.AdminRole adminRole)
        {
            return adminRole.IsAtLeast(Profile.AdminRole.Moderator);
        }
    }
}
