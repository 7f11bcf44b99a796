using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Tournament
{
    /// <summary>Splits the entry fees among the best finishers</summary>
    public static class PrizePool
    {
        /// <param name="pool">how much the players paid to play, in gold</param>
        /// <param name="places">profile id -> place</param>
        /// <param name="hasSeriesWin">whether the player won a series</param>
        /// <param name="payers">the players who actually paid</param>
        /// <returns>the prizes, profile id -> gold</returns>
        public static Dictionary<int, int> Shares(int pool, IDictionary<int, int> places,
                Func<int, bool> hasSeriesWin, IList<int> payers)
        {
            if (places == null || hasSeriesWin == null || payers == null) {
                throw new ArgumentNullException(places == null ? "places" : hasSeriesWin == null ? "hasSeriesWin" : "payers");
            }

            var shares = new Dictionary<int, int>();
            if (pool <= 0) return shares;

            // Worked example: a pool of 100 gives first 25, each semifinal share 12, and kept 100
            // - 25 - 24 = 51; integer division rounding lands in kept.
            int first = pool / 4;
            int semifinal = pool / 8;
            int kept = pool - first - 2 * semifinal;
            int leftover = 0;

            // Zero means no such player, so profile id 0 can never receive this share.
            int winner = places.Where(p => p.Value == 2 && hasSeriesWin(p.Key)).Select(p => p.Key).FirstOrDefault();
            if (winner != 0) {
                Add(shares, winner, first);
            } else {
                leftover += first; //a prize is given only to a player who won a series
            }

            var thirds = places.Where(p => p.Value == 3 && hasSeriesWin(p.Key)).Select(p => p.Key).OrderBy(p => p).ToList();
            int semis = 2 * semifinal;
            if (thirds.Count > 0) {
                // Up to two third places take one semifinal share each; more split both shares,
                // e.g. 3 players of 25 get 8 each and 1 goes to leftover.
                int each = thirds.Count <= 2 ? semifinal : semis / thirds.Count;
                foreach (var p in thirds) Add(shares, p, each);
                leftover += semis - each * thirds.Count;
            } else {
                leftover += semis;
            }

            // Whatever nobody earned goes to the place-1 player; without one it is split evenly
            // among the payers and the remainder of that division is not paid out.
            int first2 = places.Where(p => p.Value == 1 && hasSeriesWin(p.Key)).Select(p => p.Key).FirstOrDefault();
            if (first2 != 0) {
                Add(shares, first2, kept + leftover);
            } else if (payers.Count > 0) {
                int each = (kept + leftover) / payers.Count;
                foreach (var p in payers) Add(shares, p, each);
            }

            return shares;
        }

        private static void Add(Dictionary<int, int> shares, int profileId, int gold)
        {
            // Zero or negative amounts leave no entry, so every share in the result is positive.
            if (gold <= 0) return;
            shares.TryGetValue(profileId, out int had);
            shares[profileId] = had + gold;
        }
    }
}
