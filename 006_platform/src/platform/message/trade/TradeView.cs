/*
 * Snapshot of a trade sent to both parties: each side's TradeInfo plus a modified flag. It also
 * derives the trade's chat room name from the two profile ids and reports when both sides have
 * accepted.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using platform.message.types;

namespace platform.message.trade
{
    public class TradeView : Message
    {
        public readonly TradeInfo from;
        public readonly bool modified;
        public readonly TradeInfo to;

        public TradeView(TradeInfo from, TradeInfo to, bool modified)
        {
            this.from = from;
            this.to = to;
            this.modified = modified;
        }

        /// <summary>
        /// Hashes "&lt;fromId&gt;_secret_&lt;toId&gt;" with MD5, writes the hash as hex without
        /// leading zeros, and keeps the first eight characters after "Trade-". Order matters:
        /// swapping from and to gives a different room. If hashing throws, the unhashed string is
        /// used as the name.
        /// </summary>
        public string GetRoomName()
        {
            var value = from.profile.Id() + "_secret_" + to.profile.Id();
            try
            {
                var inputBytes = Encoding.UTF8.GetBytes(value);
                byte[] hash;
                using (var md5 = MD5.Create())
                {
                    hash = md5.ComputeHash(inputBytes);
                }

                var hex = ToHexString(hash);
                return "Trade-" + hex.Substring(0, Math.Min(hex.Length, 8));
            }
            catch (Exception)
            {
                return value;
            }
        }

        internal bool BothAccepted()
        {
            return from.accepted && to.accepted;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, then trims leading zeros, so bytes 0x0a 0x3f
        /// give "0a3f" and then "a3f". An empty result becomes "0".
        /// </summary>
        private static string ToHexString(byte[] bytes)
        {
            var output = new StringBuilder(bytes.Length * 2);
            foreach (var t in bytes)
            {
                output.Append(t.ToString("x2", CultureInfo.InvariantCulture));
            }

            var ret = output.ToString().TrimStart('0');
            return ret.Length == 0 ? "0" : ret;
        }
    }
}
