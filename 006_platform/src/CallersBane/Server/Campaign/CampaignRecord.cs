namespace CallersBane.Server.Campaign {
/** How far a player has gotten across their roads. */
public sealed class CampaignRecord {
    /// <summary>
    /// Fulfilled is a count of won roads and is never more than Roads when the record comes from
    /// the store.
    /// </summary>
    public CampaignRecord(int roads, int fulfilled) {
        Roads = roads;
        Fulfilled = fulfilled;
    }

    /** Campaigns started. */
    public int Roads { get; }

    /** Roads that ended won. */
    public int Fulfilled { get; }
}
}
