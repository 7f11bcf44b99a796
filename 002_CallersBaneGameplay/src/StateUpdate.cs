/*
 * Defines game effects that tell clients about state: a unit's stats, both players' resources and
 * pile sizes, a player's hand, card costs and an idol. Each one copies what it needs from the live
 * objects when constructed, and Fields writes those values into a key/value map. Every integer
 * goes into that map as long. PlayerAssets is the per-player part of ResourcesUpdate. It nests
 * CostUpdate and RuleUpdate maps through their FieldsJson methods, so the nested shape matches the
 * standalone effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    // A unit's updated stats: its tile, hp/ap/ac and its buffs.
    public sealed class StatsUpdate : Effect
    {
        public readonly Tile Target;
        public readonly int Hp;
        public readonly int Ap;
        public readonly int Ac;
        public readonly List<EnchantmentInfo> Buffs;   // null when there are none.

        public StatsUpdate(Unit p)
        {
            // Values are read once here; later changes to the unit do not alter this update.
            this.Target = p.Tile();
            Hp = p.Hp();
            Ap = p.Ap();
            Ac = p.Ac();

            this.Buffs = p.EnchantmentInfos();
            // With no buffs, Fields still writes the "buffs" key, with a null value rather than an
            // empty array.
            if (Buffs.Count == 0) {
                Buffs = null;
            }
        }

        protected override void Fields(Dictionary<string, object> o)
        {
            o["target"] = TileJson(Target);
            o["hp"] = (long)Hp;
            o["ap"] = (long)Ap;
            o["ac"] = (long)Ac;
            o["buffs"] = Buffs == null ? null : Buffs.Select(b => (object)EnchantmentInfoJson(b)).ToList();
        }

        /// <summary>
        /// Name and description keys are left out when null; type is always written as the enum
        /// name.
        /// </summary>
        internal static Dictionary<string, object> EnchantmentInfoJson(EnchantmentInfo b)
        {
            var m = new Dictionary<string, object>();
            if (b.Name != null) m["name"] = b.Name;
            if (b.Description != null) m["description"] = b.Description;
            m["type"] = b.Type.ToString();
            return m;
        }
    }

    // Both players' resources, costs, rule updates and pile sizes.
    public sealed class ResourcesUpdate : Effect
    {
        private readonly PlayerAssets whiteAssets, blackAssets;

        public ResourcesUpdate(Game g)
        {
            // Both players are read in the same constructor call, so both halves describe the same
            // game state.
            whiteAssets = new PlayerAssets(g.White);
            blackAssets = new PlayerAssets(g.Black);
        }

        protected override void Fields(Dictionary<string, object> o)
        {
            o["whiteAssets"] = whiteAssets.ToWire();
            o["blackAssets"] = blackAssets.ToWire();
        }
    }

    public sealed class PlayerAssets
    {
        private readonly Resources availableResources;
        private readonly Resources outputResources;
        private readonly CostUpdate costUpdate; // may be null
        private readonly int handSize;
        private readonly int librarySize;
        private readonly int graveyardSize;
        private readonly List<RuleUpdate> ruleUpdates = new List<RuleUpdate>();

        public PlayerAssets(Player p)
        {
            availableResources = p.Available;
            outputResources = p.Output;
            handSize = p.Hand.Count;
            librarySize = p.Library.Count;
            graveyardSize = p.Graveyard.Count;
            // Only the first cost effect is kept, cast to CostUpdate; if there are none,
            // costUpdate stays null and ToWire leaves its key out.
            var changeCostStats = new ChangeDetector.CostStats(p);
            var removeCostUpdates = changeCostStats.ChangeEffects(null);
            this.costUpdate = removeCostUpdates.Count == 0 ? null : (CostUpdate)removeCostUpdates[0];

            var persistentRuleStats = new ChangeDetector.PersistentRuleStats(p);
            var persistentRuleUpdates = persistentRuleStats.ChangeEffects(null);
            // Each persistent-rule effect is cast to RuleUpdate and kept in the order returned.
            foreach (var effect in persistentRuleUpdates) {
                ruleUpdates.Add((RuleUpdate)effect);
            }
        }

        public Dictionary<string, object> ToWire()
        {
            var o = new Dictionary<string, object> {
                ["availableResources"] = ResourcesJson(availableResources),
                ["outputResources"] = ResourcesJson(outputResources),
                ["ruleUpdates"] = ruleUpdates.Select(r => (object)r.FieldsJson()).ToList(),
                ["handSize"] = (long)handSize,
                ["librarySize"] = (long)librarySize,
                ["graveyardSize"] = (long)graveyardSize,
            };
            // costUpdate is written only when one was found, and convertedWild only when positive;
            // every other key is always present.
            if (costUpdate != null) {
                o["costUpdate"] = costUpdate.FieldsJson();
            }
            if (availableResources.ConvertedWild > 0) {
                o["convertedWild"] = (long)availableResources.ConvertedWild;
            }
            return o;
        }

        internal static Dictionary<string, object> ResourcesJson(Resources r)
        {
            // Every resource type, keyed by its name.
            var o = new Dictionary<string, object>();
            // Writes every resource type, including those at zero, so the map always has the same
            // keys.
            foreach (ResourceType t in ResourceTypes.All) {
                o[t.ToString()] = (long)r[t];
            }
            return o;
        }
    }


    // A player's hand, sent only to that player.
    public sealed class HandUpdate : Effect
    {
        private readonly int profileId;
        private readonly int maxScrollsForCycle;
        private readonly List<Card> cards;

        public HandUpdate(Player player) : this(player, player.Hand.GetCards()) {}

        public HandUpdate(Player player, List<Card> cards)
        {
            profileId = player.ProfileId;
            maxScrollsForCycle = 7;
            this.cards = cards;
        }

        /// <summary>
        /// Limits delivery to the hand's owner: the given id must equal the stored profile id.
        /// </summary>
        public override bool AllowFor(int pid)
        {
            return profileId == pid;
        }

        protected override void Fields(Dictionary<string, object> o)
        {
            o["profileId"] = (long)profileId;
            o["maxScrollsForCycle"] = (long)maxScrollsForCycle;
            o["cards"] = cards.Select(c => (object)CardJson(c)).ToList();
        }
    }

    // One player's current cost for each of the given card types.
    public sealed class CostUpdate : Effect
    {
        private readonly int profileId;
        private readonly List<KeyValuePair<long, int>> costs = new List<KeyValuePair<long, int>>();

        public CostUpdate(Player player, List<CardType> cardTypes)
        {
            profileId = player.ProfileId;
            foreach (CardType ct in cardTypes) {
                Resources c = player.Costs().Get(ct);
                // Keeps only the total of each card type's current cost, keyed by card type id, in
                // the order of the given list.
                costs.Add(new KeyValuePair<long, int>(ct.Id, c.Total()));
            }
        }

        protected override void Fields(Dictionary<string, object> o)
        {
            // Copies FieldsJson so the standalone effect and the copy nested in PlayerAssets have
            // one shape.
            foreach (var kv in FieldsJson()) {
                o[kv.Key] = kv.Value;
            }
        }

        internal Dictionary<string, object> FieldsJson()
        {
            return new Dictionary<string, object> {
                ["profileId"] = (long)profileId,
                ["costs"] = costs.Select(c => (object)new Dictionary<string, object> {
                    ["cardTypeId"] = c.Key,
                    ["cost"] = (long)c.Value,
                }).ToList(),
            };
        }
    }

    // An idol's current state.
    public sealed class IdolUpdate : Effect
    {
        private readonly Idol idol;   // a snapshot taken when the update is created

        public IdolUpdate(Idol idol)
        {
            this.idol = idol.Snapshot();
        }

        protected override void Fields(Dictionary<string, object> o)
        {
            o["idol"] = IdolJson(idol);
        }
    }
}
