using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Server.Campaign
{
    /// The setup calls a story adds to a battle at one node, when all its conditions hold.
    public sealed class BattleSetupRule
    {
        /// <summary>
        /// Null conditions or setups become empty lists; with no conditions the rule always applies
        /// at its node.
        /// </summary>
        public BattleSetupRule(string at, IEnumerable<StoryCondition> when, IEnumerable<SetupCall> setup)
        {
            At = at ?? throw new ArgumentNullException("at");
            When = (when ?? Enumerable.Empty<StoryCondition>()).ToArray();
            Setup = (setup ?? Enumerable.Empty<SetupCall>()).ToArray();
        }

        public string At { get; }

        public IReadOnlyList<StoryCondition> When { get; }

        public IReadOnlyList<SetupCall> Setup { get; }
    }
}
