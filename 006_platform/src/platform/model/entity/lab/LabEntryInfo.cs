using platform.model.entity.deck;

namespace platform.model.entity.lab
{
    /// <summary>
    /// What is shown of a lab entry: whose it is, the deck it plays and how it has done. A missing
    /// profile or deck leaves its fields null.
    /// </summary>
    public class LabEntryInfo
    {
        public readonly long? labEntryId;
        public readonly string profileName;
        public readonly string deckName;
        public readonly string resources;
        public readonly int? wins;
        public readonly int? losses;
        public readonly LabEntryEntity.State state;
        public readonly bool claimed;

        public LabEntryInfo(Profile profile, LabEntryEntity entry, CustomDeckEntity deck)
        {
            labEntryId = entry.Id();
            profileName = profile?.name;
            deckName = deck?.Name();
            resources = deck?.Resources();
            wins = entry.wins;
            losses = entry.losses;
            state = entry.state;
            claimed = entry.claimed;
        }
    }
}
