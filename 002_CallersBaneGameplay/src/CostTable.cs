using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CallersBane.Gameplay
{
    /// The cost table: the single answer to "what does a card cost".
    ///
    /// One row per card: its faction, the cost of its own faction, and its generic cost. The card's
    /// total is the two added together, and that total is the card's mana value. A card costs nothing
    /// in any other faction.
    public sealed class CostTable
    {
        /// The header row, exactly as the file carries it.
        public const string Header = "name,faction,faction_cost,generic_cost";

        /// The file the table lives in, beside the card jsons.
        public const string FileName = "generic-costs.csv";

        /// One row of the table.
        public sealed class Entry
        {
            public Entry(string name, ResourceType faction, int factionCost, int genericCost)
            {
                Name = name;
                Faction = faction;
                FactionCost = factionCost;
                GenericCost = genericCost;
            }

            /// The card's name.
            public string Name { get; }

            /// The card's faction. The faction cost is paid in this.
            public ResourceType Faction { get; }

            /// How much the faction part costs.
            public int FactionCost { get; }

            /// How much the generic part costs. Generic, so there is one number, not four.
            public int GenericCost { get; }

            /// The card's total cost, and therefore its mana value.
            public int Total
            {
                // For example, a faction cost of 2 and a generic cost of 3 give a total of 5.
                get { return FactionCost + GenericCost; }
            }

            /// What the entry says costs of one faction: the whole of it in its own faction,
            /// nothing in any other.
            public int CostOf(ResourceType resource)
            {
                // A row with a faction cost of 2 in ORDER gives 2 for ORDER and 0 for DECAY,
                // ENERGY and GROWTH.
                return resource == Faction ? FactionCost : 0;
            }
        }

        /// The entries, in file order.
        public IReadOnlyList<Entry> Entries { get; }

        private readonly Dictionary<string, Entry> byName;

        /// The entry named this way, or null when there is none. Case-blind.
        public Entry Find(string name)
        {
            Entry entry;
            // A null name returns null instead of letting TryGetValue throw ArgumentNullException.
            return name != null && byName.TryGetValue(name, out entry) ? entry : null;
        }

        private CostTable(List<Entry> entries)
        {
            Entries = entries;
            // Parse rejects case-blind duplicates before this point, so ToDictionary cannot throw
            // on a repeated key here.
            byName = entries.ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);
        }

        /// Reads the table from csv text.
        ///
        /// Any mistake stops the reading, and the message carries the line number: a table that
        /// cannot be read cannot be trusted, and a partial reading is worse than none.
        public static CostTable Parse(string csv)
        {
            if (csv == null) throw new ArgumentNullException("csv");
            // Windows line ends are folded to "\n" first so no "\r" stays on a field. A lone "\r"
            // is kept and then trimmed off, and only at the ends of the line.
            string[] lines = csv.Replace("\r\n", "\n").Split('\n');
            // Split always returns at least one element, so lines[0] exists even for "". Empty
            // text fails here as a wrong header rather than reading as an empty table.
            if (lines[0].Trim() != Header)
                throw new FormatException("line 1: the header must be \"" + Header + "\"");

            List<Entry> entries = new List<Entry>();
            Dictionary<string, int> seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // The loop starts at 1 because the header has already been checked. The count i + 1 is
            // the 1-based line number that every message reports.
            for (int i = 1; i < lines.Length; i++)
            {
                // A blank or whitespace-only line is skipped. Such a line still counts toward the
                // numbers of the lines after it.
                if (lines[i].Trim().Length == 0) continue;
                int number = i + 1;
                // The line is split on commas outside quotes. A quoted name may therefore hold a
                // comma and still count as one field.
                List<string> fields = Fields(lines[i], number);
                if (fields.Count != 4)
                    throw new FormatException(Where(number) + "4 fields (name, faction, faction cost, generic cost), not " + fields.Count);

                string name = fields[0].Trim();
                if (name.Length == 0) throw new FormatException(Where(number) + "the name is empty");
                int first;
                // Names are compared case-blind, matching the lookup in Find. "Imp" and "IMP" on
                // two lines are a duplicate, and the message names the line of the first.
                if (seen.TryGetValue(name, out first))
                    throw new FormatException(Where(number) + name + " is already on line " + first);

                // The line is recorded before the row is read. A row that then fails on its
                // faction or a cost throws anyway, so the stale record is never used.
                seen[name] = number;
                // The fields are read in the order faction, faction cost, then generic cost. With
                // two bad fields, the error named is the first of these.
                entries.Add(new Entry(name, Faction(fields[1], number), Amount(fields[2], number), Amount(fields[3], number)));
            }
            return new CostTable(entries);
        }

        /// What this table disagrees with the cards about: a row for a card the database does not
        /// have, a row whose faction is not the card's own, or a row whose faction part is under 1.
        ///
        /// It is reported rather than thrown so that every mistake is seen at once. Empty means
        /// the table and the database agree.
        public List<string> Check(CardDatabase cards)
        {
            if (cards == null) throw new ArgumentNullException("cards");
            List<string> mistakes = new List<string>();
            foreach (Entry entry in Entries)
            {
                // Each row gets at most one mistake, the first of these tests it fails. A wrong
                // faction hides a faction part under 1 until the faction is corrected.
                CardType card = cards.FindByNameNoThrow(entry.Name);
                if (card == null)
                {
                    mistakes.Add(entry.Name + ": no card has this name");
                }
                else if (card.Color() != entry.Faction)
                {
                    mistakes.Add(entry.Name + ": the card's faction is " + Show(card.Color()) + ", not " + Show(entry.Faction));
                }
                else if (entry.FactionCost < 1)
                {
                    mistakes.Add(entry.Name + ": the faction part must be 1 or more");
                }
            }
            return mistakes;
        }

        /// Writes the table's costs into the database, so the game reads them.
        ///
        /// Run this before there are decks. A deck prices its resources once, when it is built,
        /// so a deck built on the old costs keeps them. Refusing to apply an imperfect table is
        /// how a wrong cost cannot slip in quietly.
        public void ApplyTo(CardDatabase cards)
        {
            // Every row is checked before anything is written. A failure therefore leaves the
            // database exactly as it was, never half updated.
            List<string> problems = Check(cards);
            if (problems.Count > 0)
                throw new InvalidOperationException(
                    "the cost table does not apply:\n" + string.Join("\n", problems.ToArray()));
            foreach (Entry entry in Entries)
                SetCost(cards.FindByNameNoThrow(entry.Name), entry);
        }

        /// Puts this entry's costs on this card: the whole of the faction cost in the card's
        /// faction's counter, the generic part in the card's own generic cost, and every other
        /// counter back to 0. The amounts are set, not added, because a card that already has a
        /// cost is the thing the table replaces.
        public static void SetCost(CardType type, Entry entry)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (entry == null) throw new ArgumentNullException("entry");
            // All four counters are written, so a card moved to another faction loses the faction
            // cost it had before.
            type.CostDecay = entry.CostOf(ResourceType.DECAY);
            type.CostOrder = entry.CostOf(ResourceType.ORDER);
            type.CostEnergy = entry.CostOf(ResourceType.ENERGY);
            type.CostGrowth = entry.CostOf(ResourceType.GROWTH);
            type.CostGeneric = entry.GenericCost;
        }

        private static string Where(int line)
        {
            return "line " + line.ToString(CultureInfo.InvariantCulture) + ": ";
        }

        private static string Show(ResourceType? faction)
        {
            return faction.HasValue
                ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(faction.Value.ToString().ToLowerInvariant())
                : "none";
        }

        private static ResourceType Faction(string field, int line)
        {
            // The faction is matched case-blind and with spaces trimmed, so " growth " reads as
            // GROWTH.
            switch (field.Trim().ToUpperInvariant())
            {
                case "DECAY": return ResourceType.DECAY;
                case "ORDER": return ResourceType.ORDER;
                case "ENERGY": return ResourceType.ENERGY;
                case "GROWTH": return ResourceType.GROWTH;
                default:
                    // A faction that is not one of the four, including "", is a mistake, not a
                    // row with no faction.
                    throw new FormatException(Where(line)
                        + "the faction is Decay, Order, Energy or Growth, not \"" + field.Trim() + "\"");
            }
        }

        private static int Amount(string field, int line)
        {
            int value;
            // NumberStyles.None allows digits only, so signs, spaces, thousands separators and
            // decimals all fail. A value past int.MaxValue fails too, and overflow is reported as
            // a malformed cost.
            if (!int.TryParse(field.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out value))
                throw new FormatException(Where(line)
                    + "a cost is a whole number, 0 or more, not \"" + field.Trim() + "\"");
            return value;
        }

        /// The fields of one csv line. A field may be quoted, and a quote inside one is two.
        private static List<string> Fields(string line, int lineNumber)
        {
            List<string> fields = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                // Inside quotes, a doubled quote is one literal quote, and i is moved past the
                // second one. Outside quotes, a doubled quote opens and then closes a quoted
                // stretch that holds nothing.
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    current.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    // A quote can open or close anywhere in a field, not only at its ends. For
                    // example, a"b,c"d reads as the one field ab,cd.
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    fields.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            if (quoted) throw new FormatException(Where(lineNumber) + "a quote is not closed");
            // The last field is added after the loop. A trailing comma therefore yields one more
            // empty field, and the line then fails the four-field count.
            fields.Add(current.ToString());
            return fields;
        }
    }
}
