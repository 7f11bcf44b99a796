using System;
using CallersBane.Server.Balance;

namespace CallersBane.Server.Host
{
    /// The network marker salt, read from `privacy.network.salt` or `CALLERSBANE_NETWORK_SALT`; unset,
    /// there is no marker.
    public static class NetworkSaltSetting
    {
        public const string Key = "privacy.network.salt";
        public const string Env = "CALLERSBANE_NETWORK_SALT";

        /// <summary>
        /// Reads the system property, set from the config by Apply, before the environment
        /// variable; empty in both yields null.
        /// </summary>
        public static NetworkMarker Marker()
        {
            string v = java.lang.JavaSystem.GetProperty(Key);
            if (string.IsNullOrEmpty(v)) v = Environment.GetEnvironmentVariable(Env);
            return string.IsNullOrEmpty(v) ? null : new NetworkMarker(v);
        }
    }
}
