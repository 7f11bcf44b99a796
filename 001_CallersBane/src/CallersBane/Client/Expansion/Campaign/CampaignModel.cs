/*
 * Holds the last campaign state the server sent and derives what the panels need from it. That
 * covers the road, the current node, lookups of nodes and patrons, upgrade targets and deck
 * counts. Each instance query tolerates a missing state, road or array and falls back to null,
 * zero, false or an empty list. The state words and node kind labels are string constants compared
 * against the server's values.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.Campaign
{
    // The panels' point of view, kept apart from the messages themselves. Updating is the only
    // thing that ever replaces a state.
    public sealed class CampaignModel
    {
        public CampaignState State { get; private set; }
        /// <summary>
        /// Becomes true on the first update and is never set false again; the hub sends nothing
        /// before it.
        /// </summary>
        public bool ServerHasCampaign { get; private set; }

        public CampaignRoad Road { get { return State == null ? null : State.road; } }

        public void Update(CampaignState state)
        {
            ServerHasCampaign = true;
            // A null state is stored as given, which empties Road and every query while
            // ServerHasCampaign stays true.
            State = state;
        }

        /// <summary>
        /// True only in the won, lost or abandoned state.
        /// </summary>
        public bool IsOver { get { return Road != null && (Road.state == Won || Road.state == Lost || Road.state == Abandoned); } }

        /// <summary>
        /// True in the gift, tithe, pick and story states and in any state IsOver accepts.
        /// </summary>
        public bool Waits { get { return Road != null && (Road.state == Gift || Road.state == Tithe || Road.state == Pick || Road.state == Story || IsOver); } }

        /// <summary>
        /// The first node flagged current; null when none is.
        /// </summary>
        public CampaignNode Here { get { return Road == null || Road.nodes == null ? null : Road.nodes.FirstOrDefault(n => n.current); } }

        public CampaignNode Node(string id)
        {
            // The first node with the id wins if ids repeat; a null id gives null.
            return id == null || Road == null || Road.nodes == null ? null : Road.nodes.FirstOrDefault(n => n.id == id);
        }

        public int KinOf(int card)
        {
            if (Road == null || Road.kin == null) return 0;
            // The first entry from the card gives its upgraded copy. 0 means none, which DeckList
            // reads as no upgrade.
            CampaignKin kin = Road.kin.FirstOrDefault(k => k.from == card);
            return kin == null ? 0 : kin.to;
        }

        public CampaignPatron Patron(string id)
        {
            // The first patron with the id; null without a state, without patrons, or without a
            // match.
            return State == null || State.patrons == null ? null : State.patrons.FirstOrDefault(p => p.id == id);
        }

        public List<KeyValuePair<int, int>> DeckCounts()
        {
            // Pairs each card id with its copy count, in the order each id first appears. Example:
            // a deck of 5, 7, 5 gives 5 with 2 and 7 with 1.
            List<KeyValuePair<int, int>> counts = new List<KeyValuePair<int, int>>();
            if (Road == null || Road.deck == null) return counts;

            foreach (int id in Road.deck)
            {
                int at = counts.FindIndex(c => c.Key == id);
                if (at < 0) counts.Add(new KeyValuePair<int, int>(id, 1));
                else counts[at] = new KeyValuePair<int, int>(id, counts[at].Value + 1);
            }
            return counts;
        }

        // Battles on the road are created with this game type.
        public static bool IsRoadBattle(GameType type)
        {
            return type == GameType.SP_ADVENTUREMATCH;
        }

        // The states the server sends, kept as words rather than an enum.
        public const string Map = "MAP";
        public const string Stop = "STOP";
        public const string Fight = "FIGHT";
        public const string Pick = "PICK";
        public const string Story = "STORY";
        public const string Gift = "GIFT";
        public const string Tithe = "TITHE";
        public const string Won = "WON";
        public const string Lost = "LOST";
        public const string Abandoned = "ABANDONED";

        public const string GiftChoice = "gift:";
        public const string TitheChoice = "tithe:";

        // The display name of a node kind; an unknown kind shows as it is.
        public static string KindLabel(string kind)
        {
            // Example: "MERCHANT" shows as Magic Merchant, while "RUINS" shows as RUINS.
            switch (kind)
            {
                case "BATTLE": return "Battle";
                case "ELITE": return "Elite";
                case "CAMP": return "Camp";
                case "MERCHANT": return "Magic Merchant";
                case "TAVERN": return "Tavern";
                case "EVENT": return "Event";
                case "LEGEND": return "Legend";
                case "FINAL": return "The final battle";
                case "ROAMER": return "A roaming Caller";
                case "HOME": return "Home";
                case "CITY": return "City";
                case "TOWN": return "Town";
                case "STRONGHOLD": return "Stronghold";
                case "SITE": return "Site";
                case "SECRET": return "Secret";
                default: return kind;
            }
        }
    }
}
