/*
 * Collects, for one clock tick or command, the phase flags raised and the matches that began a
 * ready check or were decided.
 */
using System.Collections.Generic;

namespace CallersBane.Server.Tournament
{
    /// <summary>What changed in the tournament, so it can be saved and broadcast</summary>
    public sealed class TournamentChanges
    {
        public bool CheckinOpened { get; set; }
        public bool Started { get; set; }
        public bool Cancelled { get; set; }
        public bool Finished { get; set; }
        public bool Updated { get; set; }
        public List<BracketMatch> ReadyChecks { get; } = new List<BracketMatch>();
        public List<BracketMatch> Decided { get; } = new List<BracketMatch>();
        /// <summary>
        /// True when any flag is set or either match list has an entry.
        /// </summary>
        public bool Any => CheckinOpened || Started || Cancelled || Finished || Updated
            || ReadyChecks.Count > 0 || Decided.Count > 0;
    }
}
