using System.Collections.Generic;

namespace CallersBane.Gameplay.Client
{
    /// <summary>
    /// One queued animation effect: a name plus a small bag of its arguments (the
    /// entries of a queuedEffect in the game state).
    /// </summary>
    public sealed class QueuedEffect
    {
        /// <summary>
        /// Shared across all effects and never reset, so ids rise across games; not guarded against
        /// concurrent stamping.
        /// </summary>
        private static int runningSequenceId;

        public readonly string Type;

        /// <summary>The effect's arguments.</summary>
        public readonly Dictionary<string, object> Data;

        public float DelaySeconds;
        public bool OpponentOnly;
        public string Text;
        public QueuedEffect FeedbackFor;
        public int IdolId;
        public string Color;

        public int SequenceId { get; private set; }

        public QueuedEffect(string type, Dictionary<string, object> data = null)
        {
            Type = type;
            // Data is never null, so Field and lookups need no null check.
            Data = data ?? new Dictionary<string, object>();
        }

        /// <summary>Gives the effect the next sequence id and returns it.</summary>
        internal int StampSequenceId()
        {
            int id = ++runningSequenceId;
            SequenceId = id;
            return id;
        }

        /// <summary>How long an effect may run before it times out.</summary>
        public float TimeoutSeconds => Type == "SummonUnit" ? 7f : 6f;

        /// <summary>A named (string) argument of the effect, or null.</summary>
        public string Field(string key) =>
            Data.TryGetValue(key, out object v) ? v as string : null;

        /// <summary>
        /// Appends only the parts that apply, e.g. "Delay(1.5, opponentOnly)".
        /// </summary>
        public override string ToString() =>
            Type
            + (Type == "Delay" ? "(" + DelaySeconds + (OpponentOnly ? ", opponentOnly" : "") + ")" : "")
            + (Text != null ? "(" + Text + ")" : "")
            + (Type == "SurrenderIdolEffect" ? "(" + IdolId + ")" : "")
            + (FeedbackFor != null ? "(" + FeedbackFor.Type + ")" : "");
    }
}
