using System;
using System.Security.Cryptography;
using System.Text;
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

        /// <summary>
        /// A password typed in chat as the client sends it at sign-in: the lower-case hex SHA-256
        /// of its UTF-8 bytes.
        /// </summary>
        protected static string ClientPasswordHash(string password)
        {
            return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }
    }
}
