/*
 * Parses one when: test from story text into a kind, a name, a value and a number, then evaluates
 * it against a road's visits, wins, gold, relics and story state. Parse reports failure by
 * returning null with a message instead of throwing. Holds applies a leading ! by flipping the
 * result of Test. OwnerOf takes a place's owner from the road's story first, then from the world
 * definition, then falls back to none.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    public sealed class StoryCondition
    {
        /// <summary>
        /// Private, so Parse is the only way to build one.
        /// </summary>
        private StoryCondition(string text, bool negated, string kind, string name, string value, int number)
        {
            Text = text; Negated = negated; Kind = kind; Name = name; Value = value; Number = number;
        }

        /// <summary>
        /// Text keeps the input exactly as given, untrimmed and with any !, for use in messages.
        /// </summary>
        public string Text { get; }
        public bool Negated { get; }
        public string Kind { get; }
        public string Name { get; }
        public string Value { get; }
        /// <summary>The threshold a tally is read against, for those.</summary>
        public int Number { get; }

        /// <summary>
        /// Keys accepted before a colon; the counted tests wins, goals and gold are parsed
        /// separately, before this list is consulted.
        /// </summary>
        private static readonly string[] Named = {
            "flag", "ally", "enemy", "owner", "visited", "won", "goal", "relic", "ending", "before"
        };

        /// <summary>Reads one test from the text a <c>when:</c> list is split on: <c>flag:</c>, <c>ally:</c>,
        /// <c>enemy:</c>, <c>owner:</c> <i>place</i>=<i>people</i>, <c>visited:</c>, <c>won:</c>, <c>goal:</c>,
        /// <c>relic:</c>, <c>ending:</c>, <c>before:</c> <i>a</i>,<i>b</i>, <c>wins&gt;=</c> <i>n</i>, <c>goals&gt;=</c>
        /// <i>n</i> or <c>gold&gt;=</c> <i>n</i>, and any of the named ones with a leading <c>!</c>. Null with a
        /// reason in <paramref name="problem"/>, for a check of the file to report.</summary>
        public static StoryCondition Parse(string text, out string problem)
        {
            problem = null;
            // Null is read as empty, which then fails as not a condition.
            var t = (text ?? "").Trim();
            var negated = t.StartsWith("!", StringComparison.Ordinal);
            if (negated) t = t.Substring(1);
            // A prefix match commits to that counted kind, so wins>=x fails with the whole-number
            // message rather than the general one.
            foreach (var counted in new[] { "wins", "goals", "gold" })
            {
                var at = counted + ">=";
                if (!t.StartsWith(at, StringComparison.Ordinal)) continue;
                // NumberStyles.None takes digits only, with no sign, spaces or separators, so
                // 'wins>= 3' and 'wins>=-1' fail, and so does a value too large for int.
                if (int.TryParse(t.Substring(at.Length), NumberStyles.None,
                    CultureInfo.InvariantCulture, out var number))
                    return new StoryCondition(text, negated, counted, null, null, number);
                problem = "'" + text + "': " + counted + ">= takes a whole number";
                return null;
            }
            var colon = t.IndexOf(':');
            var key = colon < 0 ? t : t.Substring(0, colon);
            var rest = colon < 0 ? "" : t.Substring(colon + 1);
            // A missing colon, an unknown key or nothing after the colon is rejected; for example,
            // 'flag:' fails.
            if (!Named.Contains(key) || rest.Length == 0)
            {
                problem = "'" + text + "' is not a condition (flag:, ally:, enemy:, owner:place=people, visited:, won:, goal:, relic:, ending:, before:a,b, " +
                    "wins>=n, goals>=n or gold>=n, each may start with !)";
                return null;
            }
            var word = rest;
            string value = null;
            // owner splits on '=' and before splits on ','; every other kind keeps the whole rest
            // as Name, with Value left null.
            var split = key == "owner" ? '=' : key == "before" ? ',' : '\0';
            if (split != '\0')
            {
                var at = rest.IndexOf(split);
                // Both sides must be non-empty, so 'owner:=x' and 'before:a,' fail. Only the first
                // separator splits, so 'before:a,b,c' gives a and 'b,c'.
                if (at <= 0 || at == rest.Length - 1)
                {
                    problem = "'" + text + "': " + (key == "owner" ? "owner:place=people" : "before:a,b");
                    return null;
                }
                word = rest.Substring(0, at);
                value = rest.Substring(at + 1);
            }
            return new StoryCondition(text, negated, key, word, value, 0);
        }

        public bool Holds(Road road, WorldDef world)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // The != acts as exclusive or: a negated test inverts Test's result.
            return Negated != Test(road, world);
        }

        private bool Test(Road road, WorldDef world)
        {
            var story = road.Story;
            switch (Kind)
            {
                case "flag": return story.Flags.Contains(Name);
                case "ally": return story.Allies.Contains(Name);
                case "enemy": return story.Enemies.Contains(Name);
                case "owner": return OwnerOf(road, world, Name) == Value;
                case "visited": return road.Visited.Contains(Name);
                case "won": return road.Cleared.Contains(Name);
                case "goal": return story.Goals.Contains(Name);
                case "relic": return road.Relics.Contains(Name);
                case "ending": return story.Ending == Name;
                // Holds when a was visited and b was either never visited or first visited after
                // a, since IndexOf finds first visits. With visited [x,a,b], before:a,b compares 1
                // < 2 and holds, while before:b,a does not.
                case "before":
                    var first = road.Visited.IndexOf(Name);
                    var then = road.Visited.IndexOf(Value);
                    return first >= 0 && (then < 0 || first < then);
                case "wins": return road.Wins >= Number;
                case "goals": return story.Goals.Count >= Number;
                case "gold": return road.Gold >= Number;
            }
            // Parse builds only the kinds above, so no other Kind reaches here.
            return false;
        }

        public static string OwnerOf(Road road, WorldDef world, string place)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // A story override for the place wins, and a null place is looked up as the empty
            // string.
            if (road.Story.Owners.TryGetValue(place ?? "", out var mine)) return mine;
            // Without an override the world's owner is used, and a null world, an unknown place or
            // a null owner gives "none".
            return world?.Place(place)?.Owner ?? "none";
        }
    }
}
