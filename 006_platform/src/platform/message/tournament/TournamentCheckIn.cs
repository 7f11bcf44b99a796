/*
 * Handles a tournament check-in. The sideboard's string ids are parsed to longs first, and only
 * when every one parses does the sender's check-in reach the tournament service through Act.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace platform.message.tournament
{
    public class TournamentCheckIn : TournamentMessage
    {
        public string deck;
        public List<string> sideboard;

        public override Message Handle()
        {
            var ids = Ids(sideboard);
            if (ids == null)
                return Fail("Invalid card id");
            // A null deck name is passed on as an empty string.
            return Act(s => s.CheckIn(sender.Id().Value, deck ?? "", ids));
        }

        /// <summary>
        /// Parses each string with the invariant culture. One bad entry, e.g. ["12","x"], makes the
        /// whole result null, while a null list gives an empty one.
        /// </summary>
        internal static List<long> Ids(List<string> ids)
        {
            var result = new List<long>();
            foreach (var s in ids ?? Enumerable.Empty<string>())
            {
                if (!long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                    return null;
                result.Add(value);
            }
            return result;
        }
    }
}
