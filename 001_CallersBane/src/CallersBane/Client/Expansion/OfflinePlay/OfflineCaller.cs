using System;
using CallersBane.Offline;
using UnityEngine;

namespace CallersBane.Client.Expansion.OfflinePlay
{
    /// <summary>
    /// The single local account offline play signs in with.
    /// </summary>
    public static class OfflineCaller
    {
        public const string Name = "Caller";

        /// <summary>
        /// The fixed password the offline account is made and signed in with.
        /// </summary>
        public const string Password = "callers-bane-offline";

        /// <summary>True while an offline connection is the one playing.</summary>
        public static bool Playing => Unity6Offline.Playing && App.MyProfile?.ProfileInfo != null
            && string.Equals(App.MyProfile.ProfileInfo.name, Name, StringComparison.OrdinalIgnoreCase);

        /// <summary>Makes sure the offline account exists, with the hash the login sends.</summary>
        public static void Ensure() => OfflineAccount.Ensure(Name, LoginMessage.hashPassword(Password));
    }
}
