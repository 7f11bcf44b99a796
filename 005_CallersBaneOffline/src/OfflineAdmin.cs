/*
 * Runs developer actions on the offline server: granting gold and cards, building decks, and
 * listing card names. Command runs a chat-style CLI line as a shared admin profile, which DevAdmin
 * finds or creates once and then caches. The other actions call the platform entities directly.
 * Each public action goes through AsMessage, which refuses to run unless the server is Running and
 * closes the entity manager afterwards. Results come back as text starting with OK or FAILED, or
 * as lists of names.
 */
using System.Linq;
using platform.message;
using platform.message.deck;
using platform.model.entity;
using platform.model.entity.card;
using platform.util;
using reflection = System.Reflection;

namespace CallersBane.Offline {
    public static class OfflineAdmin {
        public const string DevProfileName = "OfflineDev";

        private static Profile devAdmin;

        public static bool Running { get { return OfflineServer.Status == OfflineServer.State.Running; } }

        public static string Command(string command) {
            return AsMessage(delegate {
                platform.message.chat.CliResponse result = platform.cli.Cli.Handle(DevAdmin(), command);
                // The response text sits in a non-public instance field and is read by reflection.
                // If that field is not found, only the OK or FAILED prefix is returned.
                reflection::FieldInfo text = typeof(platform.message.chat.CliResponse).GetField("text", reflection::BindingFlags.Instance | reflection::BindingFlags.NonPublic);
                return (result.success ? "OK: " : "FAILED: ") + (text != null ? (string) text.GetValue(result) : "");
            });
        }

        public static string GiveGold(string user, int amount) {
            return Command("/giveGold " + user + " " + amount);
        }

        public static string GiveCard(string user, string card, int copies = 1) {
            string result = "";
            for(int i = 0; i < copies; i++) {
                // Each copy is a separate /giveCard command for one card. The loop returns the
                // first reply that does not start with OK, and copies granted before it stay
                // granted. With copies of 0 or less, an empty string is returned.
                result = Command("/giveCard " + user + " 1 " + card);
                if(!result.StartsWith("OK", System.StringComparison.Ordinal)) {
                    return result;
                }
            }
            // For example, three copies give the last reply followed by " (x3)".
            return result + (copies > 1 ? " (x" + copies + ")" : "");
        }

        public static string GiveAllCards(string user, int copies = 1) {
            return AsMessage(delegate {
                // A missing user raises ArgumentException before any card is given.
                Profile target = Profile.FindByName(user.ToLowerInvariant()) ?? throw new System.ArgumentException("No user " + user);
                int granted = 0;
                foreach(CardType card in CardType.AllPublic()) {
                    CardCreationUtil.GiveCardsAndSave(copies, target, card, true);
                    granted++;
                }
                return "OK: gave " + copies + " of each of " + granted + " card types to " + target.name;
            });
        }

        public static string MakeDeck(string user, string deckName, string card) {
            return AsMessage(delegate {
                CardType basic = CardType.FindByNameNoThrow(card) ?? throw new System.ArgumentException("No card " + card);
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string> { basic.name, basic.name, basic.name };
                // cost picks the resource the chosen card costs, checked in the order growth,
                // energy, order, else decay. It then reads each other card's cost in that
                // resource.
                System.Func<CardType, int> cost = t => basic.costGrowth > 0 ? t.costGrowth : basic.costEnergy > 0 ? t.costEnergy : basic.costOrder > 0 ? t.costOrder : t.costDecay;
                // The deck starts with three copies of the chosen card. Other costed cards follow,
                // creatures first, then by rising cost, then by id, three copies each, until 50
                // entries. For example, 3 entries plus 15 types make 48, and the 16th type adds
                // only 2. With too few such cards the deck stays short.
                foreach(CardType other in CardType.AllPublic().Where(t => t != basic && cost(t) > 0).OrderBy(t => t.kind == CardType.Kind.CREATURE ? 0 : 1).ThenBy(cost).ThenBy(t => t.Id())) {
                    for(int i = 0; i < 3 && list.Count < 50; i++) {
                        list.Add(other.name);
                    }
                    if(list.Count >= 50) {
                        break;
                    }
                }
                return SaveDeck(user, deckName, list);
            });
        }

        public static string MakeDeck(string user, string deckName, System.Collections.Generic.IList<string> cardNames) {
            return AsMessage(delegate { return SaveDeck(user, deckName, cardNames); });
        }

        private static string SaveDeck(string user, string deckName, System.Collections.Generic.IEnumerable<string> cardNames) {
            Profile target = Profile.FindByName(user.ToLowerInvariant()) ?? throw new System.ArgumentException("No user " + user);
            System.Collections.Generic.List<string> cardIds = new System.Collections.Generic.List<string>{};
            // Grouping by name gives each distinct card in one call with its count. The created
            // cards' ids, as invariant-culture text, become the deck.
            foreach(System.Linq.IGrouping<string, string> group in cardNames.GroupBy(n => n)) {
                CardType card = CardType.FindByNameNoThrow(group.Key) ?? throw new System.ArgumentException("No card " + group.Key);
                cardIds.AddRange(CardCreationUtil.GiveCardsAndSave(group.Count(), target, card, true).Select(c => System.Convert.ToString(c.Id(), System.Globalization.CultureInfo.InvariantCulture)));
            }
            DeckSave save = new DeckSave { name = deckName, cards = cardIds };
            save.sender = target;
            // The deck is saved as if sent by the target profile. Validity is checked separately,
            // so a saved but incomplete deck is reported as OK with a NOT valid note.
            Message result = save.Handle();
            bool complete = DeckUtil.Validate(target, deckName).Count == 0;
            return (result is Ok ? "OK: " : "FAILED: ") + "deck '" + deckName + "' of " + cardIds.Count + " scrolls for " + target.name + (complete ? "" : " (NOT valid: a deck needs 50 scrolls, at most 3 of a type)");
        }

        public static System.Collections.Generic.List<string> ContentCards() {
            // Cards without tags are skipped.
            return AsMessage(delegate { return CardType.AllPublic().Where(ct => ct.tags != null && ct.tags.Has("content")).Select(ct => ct.name).ToList(); });
        }

        public static System.Collections.Generic.List<string> CardNames() {
            return AsMessage(delegate { return CardType.AllPublic().Select(ct => ct.name).OrderBy(n => n).ToList(); });
        }

        private static Profile DevAdmin() {
            if(devAdmin != null) {
                return devAdmin;
            }
            // The lowercased name is tried before the exact name. A profile found this way is used
            // as it is; only a newly created one gets the Admin role here.
            Profile existing = Profile.FindByName(DevProfileName.ToLowerInvariant()) ?? Profile.FindByName(DevProfileName);
            if(existing == null) {
                existing = new Profile(DevProfileName, DevProfileName, DevProfileName);
                existing.adminRole = Profile.AdminRole.Admin;
                existing = existing.Save();
            }
            return devAdmin = existing;
        }

        private static T AsMessage<T>(System.Func<T> call) {
            if(!Running) {
                throw new System.InvalidOperationException("The offline server is not running (sign in to \"Local (offline)\" first)");
            }
            try {
                // An exception from call still propagates, but only after the entity manager has
                // been closed.
                return call();
            } finally {
                Dao.CloseEntityManager();
            }
        }
    }
}
