/*
 * Holds one stop on a road: its node, kind, reference and merchant items, plus mutable lists that
 * fill in as play goes on. ShowChange records which ids differ between two lists. Tell appends
 * outcome lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class RoadStop
    {
        public RoadStop(string node, StopKind kind, string reference, IEnumerable<MerchantItem> items)
        {
            Node = node;
            Kind = kind;
            Ref = reference;
            // A null sequence becomes an empty list, and ToList copies the items, so later changes
            // to the caller's sequence don't reach the stop.
            Items = (items ?? Enumerable.Empty<MerchantItem>()).ToList();
            Outcome = new List<string>();
            Used = new List<string>();
            Shown = new List<int>();
        }

        public string Node { get; }
        public StopKind Kind { get; }
        public string Ref { get; }
        public IList<MerchantItem> Items { get; }
        public bool Done { get; set; }

        public IList<int> Shown { get; }

        /// <summary>
        /// Each id in before removes one matching occurrence from a copy of after, and ids with no
        /// match go first, followed by whatever of after was never matched, each kept once. For
        /// example, before [1,2,2] and after [2,3] gives [1,2,3]: 1 has no match, the first 2
        /// matches, the second 2 has none left, and 3 is left over.
        /// </summary>
        public void ShowChange(IEnumerable<int> before, IEnumerable<int> after)
        {
            if (before == null) throw new ArgumentNullException(nameof(before));
            if (after == null) throw new ArgumentNullException(nameof(after));
            var put = new List<int>(after);
            var shown = new List<int>();
            foreach (var id in before)
                if (!put.Remove(id)) shown.Add(id);
            // Shown is replaced on every call, not added to.
            Shown.Clear();
            foreach (var id in shown.Concat(put))
                if (!Shown.Contains(id)) Shown.Add(id);
        }

        public void Tell(IEnumerable<string> lines)
        {
            if (lines == null) throw new ArgumentNullException(nameof(lines));
            foreach (var line in lines)
                Outcome.Add(line);
        }

        public IList<string> Used { get; }

        public IList<string> Outcome { get; }
    }
}
