/*
 * Holds the loaded campaign data and answers lookups into it. Patrons, lands and relics are
 * indexed by id in ordinal dictionaries. Encounters, stories, taverns, events and event fights are
 * found by scanning the lists in order, and the first match wins. HiringOnly builds a new instance
 * that shares everything except a rewritten patron list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    /// What the server knows about the world: who the patrons are and what they offer.
    public sealed class CampaignContent
    {
        /// <summary>
        /// Filled by Index from the public lists; when two items share an id the later one is kept
        /// here, while the lists keep both.
        /// </summary>
        private readonly Dictionary<string, PatronDef> patrons;
        private readonly Dictionary<string, LandDef> lands;
        private readonly Dictionary<string, RelicDef> relics;

        public CampaignContent(CampaignRules rules, IEnumerable<PatronDef> patrons, IEnumerable<LandDef> lands, IEnumerable<RelicDef> relics, WorldDef world, IEnumerable<StoryDef> stories)
        {
            // Missing rules fall back to a default CampaignRules, null collections become empty,
            // and a null world stays null, which PoolOf tolerates.
            Rules = rules ?? new CampaignRules();
            World = world;
            Stories = (stories ?? Enumerable.Empty<StoryDef>()).ToArray();
            Patrons = (patrons ?? Enumerable.Empty<PatronDef>()).ToArray();
            Lands = (lands ?? Enumerable.Empty<LandDef>()).ToArray();
            Relics = (relics ?? Enumerable.Empty<RelicDef>()).ToArray();
            this.patrons = Index(Patrons, p => p.Id);
            this.lands = Index(Lands, l => l.Id);
            this.relics = Index(Relics, r => r.Id);
        }

        public CampaignRules Rules { get; }

        public WorldDef World { get; }

        public IReadOnlyList<StoryDef> Stories { get; }

        public StoryDef Story(string patron)
        {
            return Stories.FirstOrDefault(s => s.Patron == patron);
        }

        public LandDef PoolOf(string node)
        {
            // Goes from the node to its land, then to that land's Pool id, then to the land with
            // that id; any missing link gives null.
            return World == null ? null : Land(World.Land(World.Node(node)?.Land)?.Pool);
        }

        public IReadOnlyList<PatronDef> Patrons { get; }

        public IReadOnlyList<LandDef> Lands { get; }

        public IReadOnlyList<RelicDef> Relics { get; }

        /// The same content with only the given patrons left open for hire; every other open
        /// patron is closed.
        public CampaignContent HiringOnly(IEnumerable<string> hiring)
        {
            HashSet<string> open = new HashSet<string>(hiring ?? throw new ArgumentNullException("hiring"));
            return new CampaignContent(Rules,
                Patrons.Select(p => !p.Open || open.Contains(p.Id) ? p
                    : new PatronDef(p.Id, p.Card, p.Title, p.Faction, false, p.Hire, p.Nemesis, p.Boon, p.Deck, p.Pool, p.AsNemesis)),
                Lands, Relics, World, Stories);
        }

        public PatronDef Patron(string id)
        {
            // The null check is needed because Dictionary lookups throw on a null key.
            return id != null && patrons.TryGetValue(id, out PatronDef patron) ? patron : null;
        }

        public LandDef Land(string id)
        {
            return id != null && lands.TryGetValue(id, out LandDef land) ? land : null;
        }

        public RelicDef Relic(string id)
        {
            return id != null && relics.TryGetValue(id, out RelicDef relic) ? relic : null;
        }

        /// Every adversary the world contains, one way or another.
        public IEnumerable<EncounterDef> AllEncounters()
        {
            // Land encounters come before patrons' AsNemesis entries, so Encounter prefers a
            // land's entry when ids repeat.
            return Lands.SelectMany(l => l.AllEncounters()).Concat(Patrons.Where(p => p.AsNemesis != null).Select(p => p.AsNemesis));
        }

        public EncounterDef Encounter(string id)
        {
            // A linear scan over every land and patron on each call.
            return id == null ? null : AllEncounters().FirstOrDefault(e => e.Id == id);
        }

        // Taverns and events are looked up by their own id, whichever land declared them.
        public TavernDef Tavern(string id)
        {
            return id == null ? null : Lands.SelectMany(l => l.Taverns).FirstOrDefault(t => t.Id == id);
        }

        public TavernDef Event(string id)
        {
            return id == null ? null : Lands.SelectMany(l => l.Events).FirstOrDefault(t => t.Id == id);
        }

        /// The event option whose fight is the given encounter.
        public TavernOption EventFight(string encounter)
        {
            return encounter == null ? null
                : Lands.SelectMany(l => l.Events).SelectMany(e => e.Options)
                    .FirstOrDefault(o => o.Fight?.Id == encounter);
        }

        private static Dictionary<string, T> Index<T>(IEnumerable<T> items, Func<T, string> key)
        {
            Dictionary<string, T> map = new Dictionary<string, T>(StringComparer.Ordinal);
            foreach (T item in items)
            {
                // Indexer assignment lets a later item replace an earlier one with the same id
                // instead of throwing.
                map[key(item)] = item;
            }
            return map;
        }
    }
}
