namespace CallersBane.Server.Campaign {
/**
 * What the rest of a running server holds on to about its campaign: the battle pipe's hooks, the
 * service behind them and the host that started it. Each reference is volatile, set when the
 * campaign starts and cleared when it stops.
 */
public sealed class CampaignRegistry {
    /// <summary>
    /// Volatile makes a reference set or cleared on one thread visible to readers on other threads
    /// without a lock; the three are set one after another, not as one unit.
    /// </summary>
    private volatile ICampaignBattleHooks battles;
    private volatile CampaignService service;
    private volatile CampaignHost host;

    /** What a finished game is reported through; null when the campaign is off. */
    public ICampaignBattleHooks Battles {
        get => battles;
        set => battles = value;
    }

    /** The campaign's service, for the pipe's commands and the Solo button's. */
    public CampaignService Service {
        get => service;
        set => service = value;
    }

    /** The campaign's host. */
    public CampaignHost Host {
        get => host;
        set => host = value;
    }
}
}
