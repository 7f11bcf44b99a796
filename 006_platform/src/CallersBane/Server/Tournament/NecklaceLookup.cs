using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// A profile's necklace on the players-info page: the teeth its results earned, or nothing at
    /// all when a player has earned none or hides the ones he has.
    /// </summary>
    public sealed class NecklaceLookup
    {
        private readonly ITournamentStore store;

        public NecklaceLookup(ITournamentStore store)
        {
            this.store = store ?? throw new ArgumentNullException("store");
        }

        /// <summary>
        /// The tooth names his results earn him, best first; null when there are none.
        /// </summary>
        public List<string> Teeth(int profileId)
        {
            List<Tooth> teeth = Necklace.Teeth(store.Finishes(profileId));

            // Null rather than an empty list when nothing has been earned, which the page takes as
            // no necklace.
            return teeth.Count == 0 ? null : teeth.Select(t => t.ToString()).ToList();
        }

        /// <summary>
        /// The teeth to show: none while he hides them from "Players Info".
        /// </summary>
        public List<string> Shown(int profileId)
        {
            // A hidden necklace reads the same as having no teeth.
            return store.NecklaceHidden(profileId) ? null : Teeth(profileId);
        }

        /// <summary>Whether this profile hides his necklace from "Players Info".</summary>
        public bool Hidden(int profileId)
        {
            return store.NecklaceHidden(profileId);
        }
    }
}
