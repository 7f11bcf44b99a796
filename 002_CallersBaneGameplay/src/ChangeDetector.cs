/*
 * Turns successive game snapshots into client update effects by comparing each new snapshot with
 * the one kept from the previous call. Checkpoint builds fresh snapshots of unit stats, persistent
 * rules, resources, hands, costs, card stacks and idols, asks each for the effects that differ
 * from its predecessor, then keeps the new snapshots as the baseline for the next call. Each
 * nested snapshot type finds entries by linear search, with units and rules matched using ==.
 * Baselines start either empty or null, so the first call reports most present state as changed.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	/// <summary>
	/// We keep snapshots of game state details - buffs, character stats, resources, etc.
	/// We notify the client to update things if those details change.
	/// This is much simpler than figuring out what changed directly based off of effects.
	/// </summary>
	public sealed class ChangeDetector
	{
		/// <summary>
		/// https://stackoverflow.com/a/26059382
		/// </summary>
		internal static int BuffsHashCode(List<EnchantmentInfo> infos)
		{
			// Folds each enchantment into a running value, so the result depends on order: an
			// empty list gives 1, and a list holding one null entry gives 31 * 1 + 0 = 31.
			var hash = 1;
			foreach (var i in infos) {
				unchecked {
					// unchecked lets the multiplications wrap on overflow instead of throwing.
					// Name and Description are hashed with JavaHashOrder.StringHashCode rather
					// than string.GetHashCode, and the enchantment type is added as its integer
					// value.
					hash = (31 * hash) + (i == null ? 0 : ((83 * ((83 * JavaHashOrder.StringHashCode(i.Name)) + JavaHashOrder.StringHashCode(i.Description))) + (int)i.Type));
				}
			}
			return hash;
		}

		/// <summary>
		/// Lastly used rules.
		/// </summary>
		private ChangeDetector.PersistentRuleStats previousWhitePersistentRuleStats;
		/// <summary>
		/// Lastly used rules.
		/// </summary>
		private ChangeDetector.PersistentRuleStats previousBlackPersistentRuleStats;
		/// <summary>
		/// Units, resources, idols and stacks start from empty snapshots, while rules, hands and
		/// costs start null and rely on the null checks in their ChangeEffects.
		/// </summary>
		private UnitStats previousUnitStats = new UnitStats();
		private ResourceStats previousResources = new ResourceStats();
		private IdolStats previousIdols = new IdolStats();
		private HandStats previousWhiteHand;
		private HandStats previousBlackHand;
		private CardStackStats previousStackStats = new CardStackStats();
		private CostStats previousWhiteCosts;
		private CostStats previousBlackCosts;

		/// <summary>
		/// Effects come out in a fixed order: unit stats, white then black rules, the resource
		/// group from CheckpointResources, then idols.
		/// </summary>
		public List<Effect> Checkpoint(Game game)
		{
			var changes = new List<Effect>();
			var units = new UnitStats(game);
			changes.AddRange(units.ChangeEffects(previousUnitStats));
			var ps = new PersistentRuleStats(game.White);
			changes.AddRange(ps.ChangeEffects(previousWhitePersistentRuleStats));
			var ps2 = new PersistentRuleStats(game.Black);
			changes.AddRange(ps2.ChangeEffects(previousBlackPersistentRuleStats));
			changes.AddRange(CheckpointResources(game));
			var idols = new IdolStats(game);
			changes.AddRange(idols.ChangeEffects(game, previousIdols));
			// Baselines are replaced only after every comparison above, because each ChangeEffects
			// call reads the previous snapshot.
			previousUnitStats = units;
			previousIdols = idols;
			previousWhitePersistentRuleStats = ps;
			previousBlackPersistentRuleStats = ps2;
			return changes;
		}

		/// <summary>
		/// Uses the same compare-then-replace pattern for the resource pool, both hands, both cost
		/// tables and the card stacks, and writes those baseline fields itself.
		/// </summary>
		private List<Effect> CheckpointResources(Game game)
		{
			var res = new ResourceStats(game);
			var changes = new List<Effect>(res.ChangeEffects(game, previousResources));
			var wh = new HandStats(game.White);
			changes.AddRange(wh.ChangeEffects(previousWhiteHand));
			var bh = new HandStats(game.Black);
			changes.AddRange(bh.ChangeEffects(previousBlackHand));
			var wcs = new CostStats(game.White);
			changes.AddRange(wcs.ChangeEffects(previousWhiteCosts));
			var bcs = new CostStats(game.Black);
			changes.AddRange(bcs.ChangeEffects(previousBlackCosts));
			var stack = new CardStackStats(game);
			changes.AddRange(stack.ChangeEffects(previousStackStats));
			previousResources = res;
			previousWhiteHand = wh;
			previousBlackHand = bh;
			previousStackStats = stack;
			previousWhiteCosts = wcs;
			previousBlackCosts = bcs;
			return changes;
		}

		/// <summary>
		/// Similar to the persistent timers idea, this keeps track of
		/// rules that are persisting on the player. It would be cleaner to register
		/// PersistentRules with the client somehow.
		/// </summary>
		public sealed class PersistentRuleStats
		{
			/// <summary>
			/// Pairs each rule with its rounds left at snapshot time; pairs in a list let TryGet
			/// match rules with == instead of hashing.
			/// </summary>
			private readonly List<KeyValuePair<PersistentRule, int>> stats = new List<KeyValuePair<PersistentRule, int>>();
			
			public PersistentRuleStats(Player player)
			{
				foreach (var r in player.Rules()) {
					stats.Add(new KeyValuePair<PersistentRule, int>(r, r.GetRoundsLeft()));
				}
			}

			/// <summary>
			/// We're forced into linear search here by key being a role,
			/// and the corresponding mutable stuff is in another class
			/// </summary>
			private bool TryGet(PersistentRule r, out int rounds)
			{
				foreach (var e in stats) {
					if (e.Key == r) {
						rounds = e.Value;
						return true;
					}
				}
				rounds = 0;
				return false;
			}

			/// <summary>
			/// Emits a RuleUpdate for each rule that is new or whose rounds left changed, then a
			/// RuleRemoved for each rule in the older snapshot that is no longer present. With a
			/// null older snapshot every current rule is reported and none is reported removed.
			/// </summary>
			public List<Effect> ChangeEffects(PersistentRuleStats older)
			{
				var l = new List<Effect>();
				foreach (var e in stats) {
					var rule = e.Key;
					int rounds;
					// Short-circuiting keeps TryGet off a null snapshot; a rule stored with 3
					// rounds that now has 2 fails the last test and is reported.
					if (older == null || !older.TryGet(rule, out rounds) || rounds != e.Value) {
						l.Add(new RuleUpdate(rule.Card(), rule.Player().Board.Color, rule.GetRoundsLeft()));
					}
				}
				if (older != null) {
					foreach (var e in older.stats) {
						int rounds;
						var rule = e.Key;
						if (!TryGet(rule, out rounds)) {
							l.Add(new RuleRemoved(rule.Card(), rule.Player().Board.Color));
						}
					}
				}
				return l;
			}
		}

		public sealed class CostStats
		{
			private readonly List<KeyValuePair<CardType, int>> costs = new List<KeyValuePair<CardType, int>>();
			private readonly Player player;

			public CostStats(Player player)
			{
				this.player = player;
				foreach (var ct in player.Deck.GetCardTypes()) {
					// Records the total current cost, from player.Costs(), of every card type in
					// the player's deck.
					costs.Add(new KeyValuePair<CardType, int>(ct, player.Costs().Get(ct).Total()));
				}
			}

			private int CostOf(CardType ct)
			{
				foreach (var i in costs) {
					if (i.Key == ct) {
						return i.Value;
					}
				}
				// A card type that the older snapshot never recorded throws here, so both compared
				// snapshots must cover the same deck card types.
				throw new System.NullReferenceException("CostStats: no cost for " + ct.Name);
			}

			public List<Effect> ChangeEffects(CostStats old)
			{
				var changes = new List<CardType>();
				foreach (var i in costs) {
					var ct = i.Key;
					// Without an older snapshot the baseline is the card type's own
					// Cost().Total(), so on the first call only types whose current cost differs
					// from that are reported.
					var wcost = old != null ? old.CostOf(ct) : ct.Cost().Total();
					if (i.Value != wcost) {
						changes.Add(i.Key);
					}
				}
				if (changes.Count == 0) {
					return new List<Effect>();
				}
				// All changed card types go into one CostUpdate for the player rather than one
				// effect per type.
				return new List<Effect> { new CostUpdate(player, changes) };
			}
		}

		private sealed class IdolStats
		{
			/// <summary>
			/// Holds idol hit points by board position; the parameterless constructor leaves both
			/// arrays empty, so every idol counts as changed against it.
			/// </summary>
			private readonly int[] whiteIdols = new int[0];
			private readonly int[] blackIdols = new int[0];

			public IdolStats()
			{
			}

			public IdolStats(Game game)
			{
				var w = game.White.Board.Idols;
				whiteIdols = new int[w.Count];
				for (int i = 0, n = whiteIdols.Length; i < n; i++) {
					whiteIdols[i] = w[i].Hp;
				}
				var b = game.Black.Board.Idols;
				blackIdols = new int[b.Count];
				for (int i = 0, n = blackIdols.Length; i < n; i++) {
					blackIdols[i] = b[i].Hp;
				}
			}

			public List<Effect> ChangeEffects(Game game, IdolStats older)
			{
				var changes = new List<Effect>();
				for (int i = 0, n = whiteIdols.Length; i < n; i++) {
					// Idols are compared by index, and a position missing from the older snapshot
					// counts as changed; positions that exist only in the older snapshot produce
					// no effect.
					if (i >= older.whiteIdols.Length || whiteIdols[i] != older.whiteIdols[i]) {
						changes.Add(new IdolUpdate(game.White.Board.Idols[i]));
					}
				}
				for (int i = 0, n = blackIdols.Length; i < n; i++) {
					if (i >= older.blackIdols.Length || blackIdols[i] != older.blackIdols[i]) {
						changes.Add(new IdolUpdate(game.Black.Board.Idols[i]));
					}
				}
				return changes;
			}
		}

		private sealed class CardStackStats
		{
			private readonly CardStackUpdate whiteCardStack;
			private readonly CardStackUpdate blackCardStack;

			public CardStackStats()
			{
				whiteCardStack = new CardStackUpdate(PlayerColor.WHITE);
				blackCardStack = new CardStackUpdate(PlayerColor.BLACK);
			}

			public CardStackStats(Game game)
			{
				whiteCardStack = new CardStackUpdate(game.White);
				blackCardStack = new CardStackUpdate(game.Black);
			}

			public List<Effect> ChangeEffects(CardStackStats older)
			{
				var l = new List<Effect>();
				// Each stack snapshot is itself a CardStackUpdate effect, so a changed one is
				// added to the result directly without being rebuilt.
				if (!older.whiteCardStack.SameAs(this.whiteCardStack)) {
					l.Add(whiteCardStack);
				}
				if (!older.blackCardStack.SameAs(this.blackCardStack)) {
					l.Add(blackCardStack);
				}
				return l;
			}
		}

		private sealed class ResourceStats
		{
			private readonly int blackHandSize;
			private readonly int whiteHandSize;
			private readonly List<int[]> res = new List<int[]>();

			public ResourceStats()
			{
				// -1 never equals a hand count, so comparing a real snapshot against this empty
				// one always reports a change.
				blackHandSize = -1;
				whiteHandSize = -1;
			}

			public ResourceStats(Game game)
			{
				foreach (var p in game.Players()) {
					// Each player adds three arrays in order: available resources, output, and a
					// one-element array holding the converted wild count; the comparison below
					// matches arrays by position.
					res.Add(p.Available.ToArray());
					res.Add(p.Output.ToArray());
					res.Add(new[] { p.Available.ConvertedWild });
				}
				whiteHandSize = game.White.Hand.Count;
				blackHandSize = game.Black.Hand.Count;
			}

			private bool SameResources(ResourceStats older)
			{
				// A different number of arrays counts as changed; otherwise arrays are compared
				// element by element at the same list index.
				if (res.Count != older.res.Count) {
					return false;
				}
				for (int i = 0; i < res.Count; i++) {
					for (int j = 0; j < res[i].Length; j++) {
						if (res[i][j] != older.res[i][j]) {
							return false;
						}
					}
				}
				return true;
			}

			public List<Effect> ChangeEffects(Game game, ResourceStats older)
			{
				// Any resource difference or a change in either hand size yields one
				// ResourcesUpdate built from the live game, not from the snapshot.
				if (!SameResources(older) || whiteHandSize != older.whiteHandSize || blackHandSize != older.blackHandSize) {
					return new List<Effect> { new ResourcesUpdate(game) };
				}
				return new List<Effect>();
			}
		}

		/// <summary>
		/// For characters etc.
		/// </summary>
		private sealed class UnitStats
		{
			/// <summary>
			/// Hashes don't work when values can mutate. They seem to implement hashCode on Datum, but
			/// not on Unit.
			/// </summary>
			private readonly List<KeyValuePair<Unit, Stats>> map = new List<KeyValuePair<Unit, Stats>>();

			public UnitStats()
			{
			}

			public UnitStats(Game game)
			{
				// Units are listed in JavaIdentityHashOrder order, which sets the order of the
				// StatsUpdate effects returned.
				foreach (var p in JavaIdentityHashOrder.Order(game.AllUnits())) {
					map.Add(new KeyValuePair<Unit, Stats>(p, new Stats(p)));
				}
			}

			private Stats Get(Unit u)
			{
				foreach (var p in map) {
					// Lookup uses == on Unit; a unit that is not found yields null.
					if (p.Key == u) {
						return p.Value;
					}
				}
				return null;
			}

			public List<Effect> ChangeEffects(UnitStats older)
			{
				var changes = new List<Effect>();
				foreach (var p in map) {
					var stats = older.Get(p.Key);
					// A unit absent from the older snapshot also gets a StatsUpdate; units found
					// only in the older snapshot produce nothing here.
					if (stats == null || !stats.SameAs(p.Value)) {
						changes.Add(new StatsUpdate(p.Key));
					}
				}
				return changes;
			}

			private sealed class Stats
			{
				private readonly int hp;
				private readonly int ap;
				private readonly int ac;
				/// <summary>
				/// Holds the int from BuffsHashCode widened to long, so buff changes are detected
				/// without keeping the enchantment list.
				/// </summary>
				private readonly long buffsHashCode;

				public Stats(Unit p)
				{
					hp = p.Hp();
					ap = p.Ap();
					ac = p.Ac();
					// compute a hash with Java semantics
					buffsHashCode = BuffsHashCode(p.EnchantmentInfos());
				}

				public bool SameAs(Stats s)
				{
					// Any difference in the three stats or in the buff hash marks the unit as
					// changed.
					return hp == s.hp && ap == s.ap && ac == s.ac && buffsHashCode == s.buffsHashCode;
				}
			}
		}

		private sealed class HandStats
		{
			private readonly List<Card> cards;
			private readonly Player player;

			public HandStats(Player player)
			{
				cards = player.Hand.GetCards();
				this.player = player;
			}

			private bool SameCards(HandStats old)
			{
				if (this.cards.Count != old.cards.Count) {
					return false;
				}
				for (int i = 0; i < cards.Count; i++) {
					// Cards are compared position by position with Card.JavaEquals, so the same
					// cards in a new order count as a change.
					if (!Card.JavaEquals(cards[i], old.cards[i])) {
						return false;
					}
				}
				return true;
			}

			public List<Effect> ChangeEffects(HandStats old)
			{
				// With no earlier hand, as on the first Checkpoint, a HandUpdate is always sent.
				if (old == null || !SameCards(old)) {
					return new List<Effect>() { new HandUpdate(player) };
				}
				return new List<Effect>();
			}
		}
	}
}
