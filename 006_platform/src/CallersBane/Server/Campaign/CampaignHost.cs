using System;
using System.IO;
using System.Linq;
using CallersBane.Gameplay;
using platform.model.entity.vars;

namespace CallersBane.Server.Campaign {
/**
 * Wires the campaign into a running server: when the settings say so, it loads the content,
 * validates it against the card database, and only then registers the service. A disabled or
 * broken campaign leaves the registry untouched.
 *
 *  - campaign.dir (or CALLERSBANE_CAMPAIGN) points at the content directory; unset means off
 *  - campaign.hiring names the open patrons to use; left empty every open patron is used
 */
public sealed class CampaignHost {
    private readonly CampaignRegistry registry;

    private CampaignHost(CampaignService service, CampaignRegistry registry) {
        Service = service;
        this.registry = registry;
    }

    /** The service behind the pipe and the stop button. */
    public CampaignService Service { get; }

    /** Starts the campaign when settings say so, else null; on a broken content it logs why and stays off. */
    public static CampaignHost Start(
        Func<string, string> settings, CampaignRegistry registry, Action<CampaignService, int> changed) {
        if (registry == null) {
            throw new ArgumentNullException(nameof(registry));
        }
        // The settings reader is asked first; the environment variable is consulted only when
        // campaign.dir is unset or empty.
        CampaignSettings config = CampaignSettings.From(settings, Environment.GetEnvironmentVariable);
        if (!config.Enabled) {
            return null;
        }
        var problems = new System.Collections.Generic.List<string>();
        // Loader and validator problems are gathered into one list, so every problem is logged at
        // once rather than stopping at the first.
        CampaignContent content = CampaignContentLoader.FromDirectory(config.Directory, problems);
        CardDatabase cards = battle.setup.GameplayCards.Cards();
        problems.AddRange(CampaignContentValidator.Check(content, cards));
        if (problems.Count > 0) {
            foreach (string p in problems) {
                Log(p);
            }
            Log("off: the content has " + problems.Count + " problem(s)");
            return null;
        }
        if (config.Hiring != null) {
            // Names that are missing or not open are only logged; HiringOnly still receives the
            // whole list as given.
            foreach (string unknown in config.Hiring.Where(id => content.Patron(id)?.Open != true)) {
                Log("campaign.hiring: " + unknown + " is not an open patron of the content");
            }
            content = content.HiringOnly(config.Hiring);
        }
        var store = new CampaignStore();
        // Checked after validation, so a missing table is reported only for content that is
        // otherwise fine.
        if (!store.Available) {
            Log("off: the store has no campaign_roads table");
            return null;
        }
        // The multiplier is passed as a function, so the engine reads its current value each time
        // it needs it instead of a value fixed at start.
        var engine = new RoadEngine(content, cards, () => platform.model.entity.vars.Vars.RewardMultiplierAll());
        var service = new CampaignService(
            engine,
            new BattlePipeWriter(content, cards),
            store,
            new PlatformCampaignPlayers(),
            new PlatformCampaignGames(),
            java.lang.JavaSystem.Clock,
            java.lang.JavaRandoms.NewRandom());
        if (changed != null) {
            // A failure in the listener is logged and must not reach whoever raised the change.
            service.Changed += profileId => {
                try {
                    changed(service, profileId);
                } catch (Exception e) {
                    Log("could not show player " + profileId + " their road: " + e);
                }
            };
        }
        var host = new CampaignHost(service, registry);
        // The registry is filled only after every check has passed, so a failed start never leaves
        // a partial registration behind.
        registry.Service = service;
        registry.Battles = service;
        registry.Host = host;
        Log(content.Patrons.Count(p => p.Open) + " open patron(s), " + content.Lands.Count + " land(s), "
            + content.Relics.Count + " relic(s) from " + Path.GetFullPath(config.Directory));
        return host;
    }

    /** Switches the pipe off again and forgets the service; the road table stays. */
    public void Stop() {
        // Battles is cleared first, so no finished game is reported through the hooks while the
        // service is being withdrawn.
        registry.Battles = null;
        registry.Service = null;
        registry.Host = null;
    }

    private static void Log(string message) {
        System.Console.Error.WriteLine("[campaign] " + message);
    }
}
}
