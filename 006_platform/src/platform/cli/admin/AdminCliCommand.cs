using platform.model.entity;

namespace platform.cli.admin
{
    /// <summary>
    /// Gives every admin command the same access rule, and sealed stops subclasses from loosening
    /// it: Admin only.
    /// </summary>
    public abstract class AdminCliCommand : AbstractCliCommand
    {
        public sealed override bool UsableBy(Profile.AdminRole adminRole)
        {
            return adminRole.IsAtLeast(Profile.AdminRole.Admin);
        }

        /// <summary>
        /// The profile named by the argument as typed, matched regardless of case, or null.
        /// </summary>
        protected static Profile FindProfile(string name)
        {
            return Profile.FindByNameIgnoreCase(name);
        }
    }
}
