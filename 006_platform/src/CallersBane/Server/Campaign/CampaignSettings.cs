using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign {
/**
 * The campaign's configuration, read once at start from the settings reader and the environment.
 * Off unless a content directory is named.
 */
public sealed class CampaignSettings {
    /** Where the content lives; unset or empty leaves the campaign off. */
    public const string ConfigKey = "campaign.dir";

    /// <summary>
    /// Used only when campaign.dir is unset or empty; a non-empty setting always takes precedence.
    /// </summary>
    public const string Env = "CALLERSBANE_CAMPAIGN";

    /**
     * A comma-separated list of patrons to use instead of every open patron. Names that are not
     * open patrons are reported.
     */
    public const string HiringKey = "campaign.hiring";

    /** The directory of the content when the campaign is on. */
    public string Directory { get; set; }

    public bool Enabled => !string.IsNullOrEmpty(Directory);

    /** The patrons to hire; null for every open patron. */
    public IReadOnlyList<string> Hiring { get; set; }

    /// <summary>
    /// The hiring list is read only from the settings, never from the environment.
    /// </summary>
    public static CampaignSettings From(Func<string, string> settings, Func<string, string> environment) {
        if (settings == null) {
            throw new ArgumentNullException(nameof(settings));
        }
        if (environment == null) {
            throw new ArgumentNullException(nameof(environment));
        }
        string value = settings(ConfigKey);
        if (string.IsNullOrEmpty(value)) {
            value = environment(Env);
        }
        string hiring = settings(HiringKey);
        // Empty names from stray commas are dropped; "a, ,b" gives {a, b}. A value that is all
        // commas still gives an empty list, not null.
        return new CampaignSettings {
            Directory = string.IsNullOrEmpty(value) ? null : value,
            Hiring = string.IsNullOrWhiteSpace(hiring)
                ? null
                : hiring.Split(',').Select(h => h.Trim()).Where(h => h.Length > 0).ToArray(),
        };
    }
}
}
