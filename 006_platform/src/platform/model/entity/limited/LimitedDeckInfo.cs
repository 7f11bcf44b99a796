/*
 * Flattens a saved limited deck and, when given, its run into read-only fields for the owner's
 * deck list.
 */
namespace platform.model.entity.limited
{
    /// <summary>
    /// A saved limited deck as listed to its owner, with the standing of its run.
    /// </summary>
    public class LimitedDeckInfo
    {
        public readonly long? limitedId;
        public readonly string name;
        public readonly string metadata;
        public readonly string resources;
        public readonly int? wins;
        public readonly sbyte? gamesLeft;
        public readonly long timestamp;

        public LimitedDeckInfo(LimitedEntity limited, LimitedDeckEntity deck)
        {
            limitedId = deck.Id();
            name = deck.name;
            metadata = deck.metadata;
            resources = deck.resources;
            // Milliseconds since the epoch of the last update; a deck never updated reports 0.
            timestamp = deck.updated != null ? deck.updated.GetTimeInMillis() : 0L;
            // Without a run, wins and gamesLeft stay null.
            if (limited != null)
            {
                wins = limited.wins;
                gamesLeft = limited.gamesLeft;
            }
        }
    }
}
