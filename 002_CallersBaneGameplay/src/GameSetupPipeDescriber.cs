/*
 * Builds the setup text shown to one player, using the perspective given to the constructor, so
 * each line reads as "You" or "Your opponent". Describe(Game) puts the shared lines into one
 * paragraph: bet, who starts, timer, AI, preconditions, custom settings and brief deck notes. It
 * then writes one paragraph per side through the private Describe(Game, Target), which chains the
 * per-topic helpers. Each helper returns an empty string when its setting is at the default, or
 * lines ending in "\n", so the pieces concatenate directly. Repeated names are collapsed to counts
 * through DescribeWithCounts and Multiset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Renders a human-readable argument summary for a game from its {@link GameSetupPipe}: any
    /// wager, who starts with what on the board, what spells they carry, their idol health, deck
    /// setup and end conditions. Shown to a player before they accept a challenge.
    /// </summary>
    public class GameSetupPipeDescriber
    {
        /// <summary>
        /// The side the text is written for; a target equal to it is worded as "You", and
        /// Targets.Other(perspective) as the opponent.
        /// </summary>
        private readonly Target perspective;

        public GameSetupPipeDescriber(Target perspective)
        {
            this.perspective = perspective;
        }

        /// <summary>
        /// Holds text in a pending paragraph and copies it to the output only when a paragraph
        /// ends, so empty paragraphs add no delimiter. After the first NewParagraph, every later
        /// non-empty paragraph gets the delimiter in front. For example, Append("a"),
        /// NewParagraph(), Append("b") gives "a\nb". The describe lines already end in "\n", so the
        /// default delimiter leaves a blank line between paragraphs.
        /// </summary>
        private sealed class StringBuilderParagrapher
        {
            private readonly StringBuilder sb;
            private readonly StringBuilder paragraph = new StringBuilder();
            private readonly string paragraphDelimiter;
            /// <summary>
            /// Set by the first NewParagraph call and not cleared afterwards.
            /// </summary>
            private bool pendingNewParagraph;

            public StringBuilderParagrapher() : this(new StringBuilder(), "\n")
            {
            }

            public StringBuilderParagrapher(StringBuilder buffer, string paragraphDelimiter)
            {
                sb = buffer;
                this.paragraphDelimiter = paragraphDelimiter;
            }

            /// <summary>
            /// Flushes the current text before setting the flag; if nothing had been written yet,
            /// the next non-empty paragraph still starts with a delimiter.
            /// </summary>
            public void NewParagraph()
            {
                PushCurrentParagraph();
                pendingNewParagraph = true;
            }

            private void PushCurrentParagraph()
            {
                // An empty paragraph is skipped entirely, so back-to-back NewParagraph calls or a
                // section that produced no text add no extra delimiter.
                if (paragraph.Length == 0)
                {
                    return;
                }

                if (pendingNewParagraph)
                {
                    sb.Append(paragraphDelimiter);
                }

                sb.Append(paragraph);
                // Clearing the buffer lets ToString run more than once without copying the same
                // paragraph twice.
                paragraph.Length = 0;
            }

            public StringBuilderParagrapher Append(string s)
            {
                paragraph.Append(s);
                return this;
            }

            public StringBuilderParagrapher Append(char ch)
            {
                paragraph.Append(ch);
                return this;
            }

            /// <summary>
            /// Flushes first, because text appended after the last NewParagraph is still only in
            /// the pending buffer.
            /// </summary>
            public override string ToString()
            {
                PushCurrentParagraph();
                return sb.ToString();
            }
        }

        public string Describe(Game game)
        {
            var buffer = new StringBuilderParagrapher();

            // A setup with a custom game id is treated as pass-and-play here: the bet and timer
            // lines are dropped, and each side's paragraph later includes its full deck
            // description.
            bool isPassAndPlay = game.SetupPipe().GetCustomGameId() != null;

            if (!isPassAndPlay)
            {
                buffer.Append(DescribeBet(game.SetupPipe()));
            }

            buffer.Append(DescribeStart(game.SetupPipe()));

            if (!isPassAndPlay)
            {
                buffer.Append(DescribeTime(game.SetupPipe()));
            }

            buffer.Append(DescribeAiDifficulty(game));
            buffer.Append(DescribePreconditions(game.SetupPipe()));
            buffer.Append(DescribeCustomSettings(game.SetupPipe()));

            buffer.Append(DescribeDeckBriefly(game.SetupPipe(), perspective));
            buffer.Append(DescribeDeckBriefly(game.SetupPipe(), Targets.Other(perspective)));

            // Shared lines form the first paragraph; the viewer's side follows, then the
            // opponent's.
            buffer.NewParagraph();

            buffer.Append(Describe(game, perspective));

            buffer.NewParagraph();

            buffer.Append(Describe(game, Targets.Other(perspective)));

            return buffer.ToString();
        }

        private string DescribeAiDifficulty(Game game)
        {
            // A chosen difficulty takes precedence, so a fixed difficulty in the same setup map is
            // not mentioned.
            if (game.SetupPipe().GetSetupMap().ChooseDifficulty())
            {
                return "- Ai difficulty is chosen.\n";
            }

            AiDifficulty? aiDifficulty = game.SetupPipe().GetSetupMap().GetDifficulty();
            if (aiDifficulty == null)
            {
                return "";
            }

            if (aiDifficulty == AiDifficulty.NONE)
            {
                return "- Ai does not take actions.\n";
            }

            return "- Ai difficulty: " + aiDifficulty.ToString().ToLowerInvariant() + ".\n";
        }

        private string DescribePreconditions(GameSetupPipe setupPipe)
        {
            // Only a MustCompleteGamePrecondition is described; any other precondition type, or
            // none, gives an empty string.
            var mustCompletePrecondition = setupPipe.GetSetupMap().GetCustomGamePrecondition() as MustCompleteGamePrecondition;
            if (mustCompletePrecondition == null)
            {
                return "";
            }

            return "- Level '" + mustCompletePrecondition.Level + "' by " + mustCompletePrecondition.Author + " needs to be completed.\n";
        }

        private string DescribeCustomSettings(GameSetupPipe setupPipe)
        {
            var s = "";
            // Each Desc is joined with no separator, so any line breaks must come from the Desc
            // strings themselves.
            foreach (var custom in setupPipe.GetCustomSettings()) {
                s += custom.Desc;
            }

            return s;
        }

        /// <summary>
        /// Builds one side's paragraph in a fixed order: units, unit buffs, spells, idol health,
        /// resources, end condition, and for custom games the full deck.
        /// </summary>
        private string Describe(Game game, Target target)
        {
            var setupPipe = game.SetupPipe();

            var s = "";

            s += DescribeUnits(game, target);
            s += DescribeBuffs(setupPipe, target);
            s += DescribeSpells(setupPipe, target);
            s += DescribeIdols(setupPipe, target);
            s += DescribeResources(setupPipe, target);
            s += DescribeEndCondition(setupPipe, target);

            if (setupPipe.GetCustomGameId() != null)
            {
                s += DescribeDeck(setupPipe, target);
            }

            return s;
        }

        public string DescribeBet(GameSetupPipe setupPipe)
        {
            var bet = setupPipe.GetBet();

            if (bet.GetAmount() == 0)
            {
                return "";
            }

            return "- By playing this challenge, you are betting " + bet.GetAmount() + " gold.\n";
        }

        public string DescribeBetBriefly(GameSetupPipe setupPipe)
        {
            var bet = setupPipe.GetBet();

            if (bet.GetAmount() == 0)
            {
                return "";
            }

            return bet.GetAmount() + " gold";
        }

        public string DescribeStart(GameSetupPipe setupPipe)
        {
            if (setupPipe.GetSetupMap().RandomProfileStarts())
            {

                return "";
            }

            // The two booleans agree exactly when the viewer starts. Viewing as P1 with
            // Profile1Starts true, or as P2 with it false, both give "You take the first turn".
            if ((perspective == Target.P1) == setupPipe.GetSetupMap().Profile1Starts())
            {
                return "- You take the first turn.\n";
            }

            return "- Your opponent takes the first turn.\n";
        }

        public string DescribeTime(GameSetupPipe setupPipe)
        {
            return setupPipe.GetTimerSetup().Describe();
        }

        private string DescribeUnits(Game game, Target target)
        {
            var setupPipe = game.SetupPipe();

            var unitNames = new List<string>();

            // Each unit becomes one DescribeUnit string, so units with the same name and buffs
            // collapse into one counted entry, such as three equal units shown as "3x" plus that
            // text.
            foreach (var unit in setupPipe.GetPlayer(target).Units()) {
                unitNames.Add(DescribeUnit(unit));
            }

            if (unitNames.Count == 0) {
                return "";
            }

            return (target == perspective ? "- You start with " : "- Your opponent starts with ") + DescribeWithCounts(unitNames, ", ") + "\n";
        }

        private string DescribeUnit(Unit unit)
        {
            // The "boss " prefix keeps boss units from merging with ordinary units of the same
            // card type in the counted list.
            string name = unit.IsBoss() ? "boss " + unit.Card.Type.Name : unit.Card.Type.Name;

            var buffNames = new List<string>();
            var enchantments = unit.EnchantmentRules();
            foreach (var enchantment in enchantments) {
                // STARTBUFF enchantments are left out; the rest are shown by name with counts,
                // giving text such as "boss X [2x Y]".
                if (enchantment.GetEnchantmentType() == EnchantmentType.STARTBUFF) {
                    continue;
                }

                buffNames.Add(enchantment.GetEnchantmentInfo().Name);
            }

            if (buffNames.Count == 0) {
                return name;
            }

            return name + " [" + DescribeWithCounts(buffNames, ", ") + "]";
        }


        private string DescribeSpells(GameSetupPipe setupPipe, Target target)
        {
            var s = "";

            foreach (var spell in setupPipe.GetMainBeginSetups()) {
                if (spell.GetTarget() != target) {
                    continue;
                }

                // Of the target's main-begin setups, only these three kinds are listed, one
                // Describe() line each.
                if (!(spell is SpellAtMainBeginSetup) && !(spell is ChampionReturn) && !(spell is GroundSetup)) {
                    continue;
                }

                s += spell.Describe() + "\n";
            }

            return s;
        }

        private string DescribeBuffs(GameSetupPipe setupPipe, Target target)
        {
            var buffNames = new List<string>();

            foreach (var unit in setupPipe.GetUnitSetups()) {
                if (!(unit is BuffUnitCreatedSetup)) {
                    continue;
                }

                if (((BuffUnitCreatedSetup)unit).GetTarget() != target) {
                    continue;
                }

                buffNames.Add(((BuffUnitCreatedSetup)unit).Describe());
            }

            if (buffNames.Count == 0) {
                return "";
            }

            return (target == perspective ? "- Your units start with " : "- Your opponent's units start with ") + DescribeWithCounts(buffNames, ", ") + "\n";
        }

        /// <summary>
        ///   Joins descriptive strings with their multiplicity made explicit: "2x melee, ranged, 3x
        ///   +1000". Repeats are collapsed.
        /// </summary>
        private static string DescribeWithCounts(IEnumerable<String> items, string itemSeparator)
        {
            // For example, items "a", "b", "a" give a→2 and b→1, printed as "2x a, b" if the
            // ordering puts a first; an item seen once gets no "1x" prefix.
            var entries = Multiset(items);
            var sb = new StringBuilder();
            int remaining = entries.Count;
            foreach (var entry in entries) {
                sb.Append((entry.Value > 1 ? entry.Value + "x " : "") + entry.Key);
                // The countdown puts a separator between entries but none after the last; no items
                // gives an empty string.
                if (--remaining > 0) {
                    sb.Append(itemSeparator);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        ///   Each distinct item with the number of times it occurs.
        /// </summary>
        private static List<KeyValuePair<string, int>> Multiset(IEnumerable<String> items)
        {
            var counts = new Dictionary<string, int>();
            var order = new List<string>();
            foreach (var item in items) {
                // Only the first sighting of an item goes into the list, so the list holds each
                // distinct key once while the dictionary holds the counts.
                if (counts.TryGetValue(item, out var n)) {
                    counts[item] = n + 1;
                } else {
                    counts[item] = 1;
                    order.Add(item);
                }
            }

            // Ordered the way Java's HashMap iterates its keys (see JavaHashOrder).
            return JavaHashOrder
                .Order(order, JavaHashOrder.StringHashCode)
                .Select(k => new KeyValuePair<string, int>(k, counts[k]))
                .ToList();
        }

        private string DescribeIdols(GameSetupPipe setupPipe, Target target)
        {
            string s = target == perspective ? "- Your idols start with health " : "- Your opponent's idols start with health ";

            // Five idols, each assumed to start at 10 unless an init setup for this target changes
            // it.
            int[] idolHps = new int[] {10, 10, 10, 10, 10};

            // Setups apply in order, so later ones overwrite earlier ones. IdolsSetup sets all
            // five, IdolHpSetup can only lower its row, and IdolSetup sets its row outright. For
            // example, IdolsSetup 8 then IdolHpSetup row 2 with 5 gives [8, 8, 5, 8, 8]. Row
            // values index the five-slot array, so they must be 0 to 4.
            foreach (var idol in setupPipe.GetInitSetups()) {
                if (idol.GetTarget() != target) {
                    continue;
                }

                if (idol is IdolsSetup) {
                    for (int i = 0; i < idolHps.Length; i++) {
                        idolHps[i] = ((IdolsSetup)idol).GetAmount();
                    }
                }

                if (idol is IdolHpSetup) {
                    idolHps[((IdolHpSetup)idol).Row] = Math.Min(idolHps[((IdolHpSetup)idol).Row], ((IdolHpSetup)idol).Hp);
                }

                if (idol is IdolSetup) {
                    idolHps[((IdolSetup)idol).Row()] = ((IdolSetup)idol).Hp();
                }
            }

            bool diffs = false;

            s += "[";
            for (int i = 0; i < idolHps.Length; i++) {
                if (idolHps[i] != 10) {
                    diffs = true;
                }

                s += idolHps[i].ToString();
                if (i < idolHps.Length - 1) {
                    s += ", ";
                }
            }

            s += "]\n";

            // The text is built regardless, but it is returned only when some idol differs from
            // 10.
            if (!diffs) {
                return "";
            }

            return s;
        }

        public string DescribeDeckBriefly(GameSetupPipe setupPipe, Target target)
        {
            // Runs the full DescribeDeck only to test for emptiness, so it reaches the same deck
            // lookups DescribeDeck does.
            if (DescribeDeck(setupPipe, target).Length == 0) {
                return "";
            }

            if (target == perspective) {
                return "- You have custom deck settings.\n";
            } else {
                return "- Your opponent has custom deck settings.\n";
            }
        }

        public string DescribeDeck(GameSetupPipe setupPipe, Target target)
        {
            var setupMap = setupPipe.GetSetupMap();
            var deckSetup = setupMap.GetDeckSetup(target);

            // True when target is the viewer's side; passed to UntypedDescription to choose its
            // wording.
            bool isFirstPlayer = target == perspective;

            if (deckSetup is RandomCardsSetup) {
                return ((RandomCardsSetup)deckSetup).UntypedDescription(isFirstPlayer);
            }

            if (!setupPipe.IsBorrowingCards(target)) {
                return "";
            }

            int ownerProfileId = setupPipe.GetPlayer(target).ProfileId;
            // Looks up the target profile's deck with an empty deck name, through GetBorrowedDeck
            // for DeckSetups and GetDeck otherwise.
            Deck deckWithUnknownDeckName = deckSetup is DeckSetups? ((DeckSetups)deckSetup).GetBorrowedDeck(ownerProfileId, "") : deckSetup.GetDeck(ownerProfileId, "");

            var cardNames = new List<string>();

            foreach (var card in deckWithUnknownDeckName.GetCards()) {
                cardNames.Add(card.Type.Name);
            }

            var alwaysInDeck = Multiset(cardNames);

            var s = new StringBuilder();
            if (deckSetup is DeckSetups) {
                s.Append(((DeckSetups)deckSetup).UntypedDescription(isFirstPlayer));
            }

            // Unlike DescribeWithCounts, every card gets a count, even "1x", on its own indented
            // line. The countdown adds breaks between lines, and the append after the loop ends
            // the last one.
            if (alwaysInDeck.Count > 0) {
                s.Append("- Always in deck:\n");
                int remaining = alwaysInDeck.Count;
                foreach (var entry in alwaysInDeck) {
                    s.Append("    ");
                    s.Append(entry.Value);
                    s.Append("x ");
                    s.Append(entry.Key);

                    if (--remaining > 0) {
                        s.Append('\n');
                    }
                }

                s.Append('\n');
            }

            return s.ToString();
        }

        private string DescribeResources(GameSetupPipe setupPipe, Target target)
        {
            string s = target == perspective ? "- You start with " : "- Your opponent starts with ";

            // Only the first ResourcesSetup for the target is described, because the method
            // returns inside the loop. A null type gives "N resources"; otherwise the lower-cased
            // type name goes between the amount and " resources".
            foreach (var resource in setupPipe.GetInitSetups()) {
                if (resource.GetTarget() != target) {
                    continue;
                }

                if (!(resource is ResourcesSetup)) {
                    continue;
                }

                var resourcesSetup = (ResourcesSetup)resource;
                var resourceType = resourcesSetup.GetResourceType();
                if (resourceType == null) {
                    return s + resourcesSetup.GetAmount() + " resources\n";
                }

                return s + resourcesSetup.GetAmount() + " " + resourceType.ToString().ToLowerInvariant() + " resources\n";
            }

            return "";
        }

        private string DescribeEndCondition(GameSetupPipe setupPipe, Target target)
        {
            var endCondition = setupPipe.EndCondition().Get(target);

            // The default end condition is not mentioned; any other describes itself, told whether
            // it belongs to the viewer.
            if (endCondition is DefaultEndCondition) {
                return "";
            }

            return endCondition.Describe(target == perspective) + "\n";
        }
    }
}
