using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace CallersBane.Server.Balance
{
    /// <summary>
    /// Replaces a client address with a short stable marker before it is written
    /// anywhere.
    ///
    /// IPv4 is cut to its first three octets. IPv6 is cut to the 64 bits an
    /// address is assigned on. HMAC rather than a plain hash keeps the salt the
    /// only way to undo it.
    /// </summary>
    public sealed class NetworkMarker
    {
        public const int Length = 16;

        private readonly byte[] key;

        public NetworkMarker(string salt)
        {
            if (string.IsNullOrEmpty(salt)) throw new ArgumentException("The network salt is empty", "salt");
            key = Encoding.UTF8.GetBytes(salt);
        }

        /// <returns>The marker, or null when the address cannot identify a network.</returns>
        public string Mark(IPAddress address)
        {
            if (address == null) return null;

            // Mapped IPv4 becomes plain IPv4, so the same client gets one marker whichever socket
            // form it used.
            if (address.IsIPv4MappedToIPv6) address = address.MapToIPv4();
            bool v4 = address.AddressFamily == AddressFamily.InterNetwork;
            byte[] whole = address.GetAddressBytes();

            // The family is part of the material, so one family's address can
            // never collide with the other's truncated one.
            int kept = v4 ? whole.Length - 1 : 8;
            byte[] material = new byte[1 + kept];
            material[0] = v4 ? (byte)4 : (byte)6;
            Array.Copy(whole, 0, material, 1, kept);

            byte[] digest;
            // The key comes from the salt, so the same salt always gives the same marker across
            // restarts.
            using (HMACSHA256 hmac = new HMACSHA256(key)) digest = hmac.ComputeHash(material);

            System.Text.StringBuilder hex = new System.Text.StringBuilder(Length);
            // Hex for the first 8 digest bytes, which is Length (16) characters.
            for (int i = 0; i < 8; i++) hex.Append(digest[i].ToString("x2", CultureInfo.InvariantCulture));
            return hex.ToString();
        }
    }
}
