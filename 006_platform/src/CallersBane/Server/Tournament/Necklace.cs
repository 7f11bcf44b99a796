using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Tournament
{
    /// <summary>One result a profile has to its credit: the tooth it earned, and when.</summary>
    public sealed class Finish
    {
        public Finish(Tooth tooth, long at)
        {
            Tooth = tooth;
            At = at;
        }

        public Tooth Tooth { get; }

        public long At { get; }
    }

    /// <summary>The slots a toothed item has, and which results count for them.</summary>
    public static class Necklace
    {
        public const int Slots = 10;

        /// <summary>
        /// A profile's necklace: its best <see cref="Slots"/> results, best first by the ordering of
        /// <see cref="Tooth"/>, the newer first among equal teeth.
        /// </summary>
        public static List<Tooth> Teeth(IEnumerable<Finish> finishes)
        {
            // Tooth sorts by its default comparer, lowest first; a null input gives an empty
            // necklace.
            return (finishes ?? Enumerable.Empty<Finish>())
                .OrderBy(f => f.Tooth)
                .ThenByDescending(f => f.At)
                .Take(Slots)
                .Select(f => f.Tooth)
                .ToList();
        }
    }
}
