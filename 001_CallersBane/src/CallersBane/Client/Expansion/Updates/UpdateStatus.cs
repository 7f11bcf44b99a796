/*
 * An immutable snapshot of an update's progress, holding its state, kind, latest pointer, done and
 * total counters and any error, with Fraction turning the counters into a share of completion.
 */
using System;

namespace CallersBane.Client.Expansion.Updates
{
    public sealed class UpdateStatus
    {
        public UpdateStatus(UpdateState state, UpdateKind kind, LatestPointer latest, long done, long total, string error)
        {
            State = state;
            Kind = kind;
            Latest = latest;
            Done = done;
            Total = total;
            Error = error;
        }

        public UpdateState State { get; }
        public UpdateKind Kind { get; }
        public LatestPointer Latest { get; }
        /// <summary>Progress so far, in the units of <see cref="Total"/>.</summary>
        public long Done { get; }
        public long Total { get; }
        public string Error { get; }

        public float Fraction
        {
            // A Total of zero or less gives 0 rather than dividing by it, and Done past Total is
            // capped, so Done 150 of Total 100 gives 1.
            get { return Total <= 0 ? 0f : (float)Math.Min(1.0, (double)Done / Total); }
        }
    }
}
