using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace CallersBane.Gameplay
{
	/// <summary>Compares keys by reference, hashing them by their identity.</summary>
	internal sealed class ReferenceKeyComparer<T> : IEqualityComparer<T>
	{
		public static readonly ReferenceKeyComparer<T> Instance = new ReferenceKeyComparer<T>();

		public bool Equals(T x, T y)
		{
			return (object)x == (object)y;
		}

		public int GetHashCode(T obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}

	// ---- CallersBane.Gameplay/Model/Map/JavaIdentityHashOrder.cs ----
	
	/// <summary>Orders keys as a Java 8 HashMap keyed by identity hash would iterate them.</summary>
	public static class JavaIdentityHashOrder
	{

  /// <summary>The distinct keys, in the iteration order of such a map.</summary>
  public static List<T> Order<T>(IList<T> keys)
  {
    // Keys are bucketed by the identity hash that JavaIdentityHash gives, and duplicates are
    // dropped by the given key equality, so iteration follows Java 8 bucket order rather than
    // insertion order.
    Java8HashMap<T, bool> map = new Java8HashMap<T, bool>(k => JavaIdentityHash.HashCode(k), JavaHashOrder.DistinctKeys<T>());
    foreach (T key in keys)
      map.Put(key, true);
    // A fresh list, so later changes do not touch the map.
    return new List<T>(map.KeySet());
  }
	}
	
	// ---- CallersBane.Gameplay/Model/Player/Random.cs ----
	
	public static class RandomUtil
	{

		private static JavaRandom fallback = new JavaRandom(0L);
		/// <summary>
		/// Each thread keeps its own stack of pushed generators, so seeded runs on different
		/// threads do not interleave.
		/// </summary>
		[ThreadStatic]
		private static Stack<JavaRandom> stack;


		public static JavaRandom Random()
		{
			// With nothing pushed on this thread, the shared fallback generator is used; it is not
			// thread-static.
			if (stack == null || stack.Count <= 0)
				return fallback;
			return stack.Peek();
		}

		public static void SetGlobal(JavaRandom global)
		{
			fallback = global;
		}

		public static int Depth
		{
			get
			{
				return stack == null ? 0 : stack.Count;
			}
		}

		/// <summary>
		/// Generate a random integer [0, limit[
		/// </summary>
		public static int Rnd(int n)
		{
			return Random().NextInt(n);
		}

		/// <summary>
		/// Generate a random double [0..1[
		/// </summary>
		public static double Rnd()
		{
			return Random().NextDouble();
		}

		/// <summary>
		/// Push a new random generator on the stack
		/// </summary>
		public static void Push(JavaRandom r)
		{
			if (stack == null)
				stack = new Stack<JavaRandom>();
			stack.Push(r);
		}

		/// <summary>
		/// Pops the current random generator, and uses the
		/// previously pushed generator
		/// </summary>
		public static void Pop()
		{
			// Throws if nothing was ever pushed on this thread: every Pop must pair with an
			// earlier Push.
			stack.Pop();
		}

		public static void SetSeed(long seed)
		{
			// Reseeds whichever generator is current, which may be the shared fallback.
			Random().SetSeed(seed);
		}

		public static void Shuffle<T>(IList<T> list)
		{
			Random().Shuffle(list);
		}
	}
	
	// ---- CallersBane.Gameplay/Model/Map/TileSet.cs ----
	
	/// <summary>
	/// A LinkedHashSet-style collection for Tile: identity equality and hash (tiles are singletons),
	/// insertion order preserved.
	/// </summary>
	public sealed class TileSet : IEnumerable<Tile>
	{
		private readonly List<Tile> order = new List<Tile>();
		private readonly HashSet<Tile> members = new HashSet<Tile>();

		public TileSet()
		{
		}
		public TileSet(Tile tile)
		{
			Add(tile);
		}
		public TileSet(IEnumerable<Tile> tiles)
		{
			AddAll(tiles);
		}

		public int Size()
		{
			return order.Count;
		}
		public int Count
		{
			get
			{
				return order.Count;
			}
		}
		public bool IsEmpty()
		{
			return order.Count == 0;
		}

		public bool Contains(Tile t)
		{
			return t != null && members.Contains(t);
		}

		public Tile Get(int n)
		{
			return order[n];
		}

		public Tile[] ToArray()
		{
			return order.ToArray();
		}

		public List<Tile> ToList()
		{
			return new List<Tile>(order);
		}

		public bool Add(Tile t)
		{
			// Duplicates are refused through the hash set, keeping the order list free of repeats.
			if (t == null || !members.Add(t)) // can't add null
				return false;
			order.Add(t);
			return true;
		}

		public bool AddAll(IEnumerable<Tile> ts)
		{
			bool changed = false;
			// The input is copied first, so adding from an enumeration of this very set does not
			// modify it during iteration.
			foreach (Tile t in ts.ToList())
			{
				changed |= Add(t);
			}
			return changed;
		}

		public bool Remove(Tile t)
		{
			if (!members.Remove(t))
				return false;
			// Linear in the set size; the hash set check above skips the scan for absent tiles.
			order.Remove(t);
			return true;
		}
		
		public TileSet FilterEmpty()
		{
			return new TileSet(order.Where(t => t.IsEmpty));
		}


		/// <summary>
		/// A filter on units on these tiles
		/// </summary>
		public UnitFilter UnitFilter()
		{
			return new UnitFilter(this);
		}

		/// <summary>
		/// Return the units present on these tiles.  Same as UnitFilter.Units()
		/// </summary>
		public List<Unit> FilterUnits()
		{
			return UnitFilter().Units();
		}

		/// <summary>
		/// Choose a random tile from the set of tiles, or null if none
		/// </summary>
		public Tile Choice()
		{
			int size = Size();
			if (size == 0)
				return null;
			// The pick draws from the current thread's generator, so a pushed seed makes it
			// reproducible.
			return order[RandomUtil.Rnd(size)];
		}

		/// <summary>
		/// Return n random tiles at most, or less of these tiles, as a new list
		/// </summary>
		public List<Tile> Sample(int n)
		{
			List<Tile> all = ToList();
			RandomUtil.Shuffle(all);
			// A negative n makes GetRange throw.
			return all.GetRange(0, Math.Min(all.Count, n));
		}
		
		public IEnumerator<Tile> GetEnumerator()
		{
			return order.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override bool Equals(object o)
		{
			TileSet other = o as TileSet;
			// Equality ignores order; the hash sum below is order-independent to match.
			return other != null && members.SetEquals(other.members);
		}

		public override int GetHashCode()
		{
			return order.Sum(t => t.GetHashCode());
		}

		public override string ToString()
		{
			return "[" + string.Join(", ", order) + "]";
		}
	}
	
	// ---- CallersBane.Gameplay/Model/Map/UnitFilter.cs ----
	
	/// <summary>
	/// A lazy filter: fluent methods each add one predicate to this filter and return it, and
	/// evaluation runs once with all of them.  A unit is included when every predicate holds.  The
	/// terminal operations are Units, Choice, Sample, Tiles, Count, IsEmpty.
	/// </summary>
	public sealed class UnitFilter : IEnumerable<Unit>
	{
		public delegate bool IUnitFilter(Unit unit);

		private readonly List<Unit> source;
		private readonly List<IUnitFilter> filters = new List<IUnitFilter>();

		public UnitFilter()
		{
			this.source = new List<Unit>();
		}
		public UnitFilter(IEnumerable<Unit> units)
		{
			// A List passed in is kept, not copied, so later changes to it show in the results.
			this.source = units as List<Unit> ?? new List<Unit>(units);
		}
		public UnitFilter(TileSet tiles)
		{
			this.source = new List<Unit>();
			foreach (Tile t in tiles)
			{
				// Empty tiles are skipped; the units are captured now, not when the filter is
				// evaluated.
				if (t.IsOccupied)
					source.Add(t.Unit);
			}
		}

		private UnitFilter With(IUnitFilter f)
		{
			filters.Add(f);
			// Mutates and returns this filter, so the predicates added through one reference are
			// seen by every holder of it.
			return this;
		}

		public UnitFilter Creatures()
		{
			return With(u => u.Card.IsCreature());
		}
		public UnitFilter Structures()
		{
			return With(u => u.Card.IsStructure());
		}
		public UnitFilter AcEnabled()
		{
			return With(u => u.AcEnabled());
		}
		public UnitFilter AcAboveZero()
		{
			// AC enablement is checked first so Ac() is read only for units with an enabled
			// countdown.
			return With(u => u.AcEnabled()).With(u => u.Ac() > 0);
		}
		public UnitFilter DistanceAttack()
		{
			return With(u => u.HasDistanceAttackRule());
		}
		public UnitFilter NonDecay()
		{
			return With(u => u.Card.Cost()[ResourceType.DECAY] == 0);
		}
		public UnitFilter NonTokens()
		{
			return With(u => !u.IsToken());
		}
		public UnitFilter AttackRule()
		{
			return With(u => u.HasAttackRule());
		}
		public UnitFilter NonBoss()
		{
			return With(u => !u.IsBoss());
		}
		public UnitFilter IsAlive()
		{
			return With(u => !u.IsDestroyed());
		}
		public UnitFilter Exclude(Unit exclude)
		{
			return With(u => !u.Equals(exclude));
		}
		public UnitFilter Exclude(IUnitFilter exclude)
		{
			return With(u => !exclude(u));
		}
		public UnitFilter CardType(CardType cardType)
		{
			return With(u => u.Card.Type.Equals(cardType));
		}
		public UnitFilter SubType(SubType subType)
		{
			return With(u => u.IsSubType(subType));
		}
		public UnitFilter SubType(IEnumerable<SubType> subTypes)
		{
			var set = subTypes.ToList();
			// A unit passes if it has any of the listed sub types; an empty list excludes every
			// unit.
			return With(u => set.Any(u.IsSubType));
		}
		public UnitFilter Cursed()
		{
			return With(u => u.ModifierRules().Any(r => r is CurseModifierMarker));
		}
		public UnitFilter Enchanted()
		{
			return With(u => u.IsEnchanted());
		}
		public UnitFilter Custom(IUnitFilter filter)
		{
			return With(filter);
		}
		public UnitFilter OnRow(int row)
		{
			return With(u => u.Tile().Position.Row == row);
		}
		/// <summary>
		/// Keep the units that act as melee attackers in the attack phase.
		/// </summary>
		public UnitFilter Melee()
		{
			return With(u =>
			{
				AttackForwardContinuous melee = new AttackForwardContinuous();
				foreach (PhaseRule rule in u.PhaseRules(Phase.ATTACK))
				{
					// An exact type match counts; subclasses count only through CanOverride below.
					if (rule.GetType() == melee.GetType())
						return true;
					AttackPhaseRule attack = rule as AttackPhaseRule;
					if (attack != null && melee.CanOverride(attack))
						return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Whether a unit passes every predicate.
		/// </summary>
		public bool Include(Unit unit)
		{
			foreach (IUnitFilter filter in filters)
			{
				if (!filter(unit))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The tiles of the filtered units, as a new TileSet.
		/// </summary>
		public TileSet Tiles()
		{
			TileSet tiles = new TileSet();
			foreach (Unit u in source)
			{
				if (Include(u))
					tiles.Add(u.Tile());
			}
			return tiles;
		}

		/// <summary>
		/// The number of matching units, as computed now.
		/// </summary>
		public int Count()
		{
			// Every terminal operation reruns all predicates over the source, so results follow
			// the units' current state.
			return source.Count(Include);
		}
		public bool IsEmpty()
		{
			return !source.Any(Include);
		}
		public List<Unit> Units()
		{
			return source.Where(Include).ToList();
		}
		public Unit Choice()
		{
			List<Unit> units = Units();
			return units.Count == 0 ? null : units[RandomUtil.Rnd(units.Count)];
		}
		public List<Unit> Sample(int n)
		{
			List<Unit> all = Units();
			RandomUtil.Shuffle(all);
			return all.GetRange(0, Math.Min(all.Count, n));
		}

		/// <summary>
		/// Evaluates the filter when the enumeration starts, like the other operations.
		/// </summary>
		public IEnumerator<Unit> GetEnumerator()
		{
			return Units().GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
	
	// ---- CallersBane.Gameplay/Model/Planning/PositionColor.cs ----
	
	/// <summary>
	/// A {@link Position} in the context of a color: the intended target of an ability, an attack or a
	/// placement.
	/// </summary>
	public sealed class PositionColor
	{
		public readonly Position Position;
		public readonly PlayerColor Color;

		public PositionColor(Position position, PlayerColor color)
		{
			this.Position = position;
			Color = color;
		}

		public override String ToString()
		{
			return (Color == PlayerColor.WHITE ? "W" : "B") + "," + Position;
		}
	}
	
	// ---- CallersBane.Gameplay/Model/Player/SelectableTiles.cs ----
	
	/// <summary>
	/// The tiles whose content is to be selected or targeted, up to two, in order.  The DataMap carries
	/// the selection back in the same order.
	/// </summary>
	public sealed class SelectableTiles
	{
		public SelectableTiles() : this((TileSet)null, (TileSet)null)
		{
		}
		public SelectableTiles(TileSet tiles) : this(tiles, (TileSet)null)
		{
		}

		// This class can be a bit overdesigned if it is only used that way
		// But it was designed when using tiles = null as parameter was still accepted.
		private readonly List<TileSet> tileSets = new List<TileSet>();
		public SelectableTiles(TileSet tiles1, TileSet tiles2)
		{
			if (tiles1 != null)
			{
				tileSets.Add(tiles1);
			}
			if (tiles2 != null)
			{
				tileSets.Add(tiles2);
			}
		}

		public TileSet Tiles1()
		{
			return tileSets.Count == 0 ? null : tileSets[0];
		}

		public TileSet Tiles2()
		{
			return tileSets.Count < 2 ? null : tileSets[1];
		}

		public bool HasNoSelectable()
		{
			return tileSets.Count == 0;
		}
		public bool HasOneSelectable()
		{
			return tileSets.Count == 1;
		}
		public bool HasTwoSelectable()
		{
			return tileSets.Count == 2;
		}
	}
	
	// ---- CallersBane.Gameplay/Model/Player/DataMap.cs ----
	
	/// <summary>
	/// Positions chosen by a human player to play a card or activate an ability.
	/// </summary>
	public sealed class DataMap
	{
		private readonly List<PositionColor> positions = new List<PositionColor>();

		public DataMap()
		{
		}

		public DataMap(Tile tile1, Tile tile2)
		{
			// The second position may only be set after the first, so Pos2 never stands alone.
			if (tile1 == null && tile2 != null)
				throw new ArgumentException("tile1 is null and tile2 is not");
			if (tile1 != null)
				positions.Add(new PositionColor(tile1.Position, tile1.Board.Color));
			if (tile2 != null)
				positions.Add(new PositionColor(tile2.Position, tile2.Board.Color));
		}

		public PositionColor Pos1()
		{
			return positions.Count == 0 ? null : positions[0];
		}
		public PositionColor Pos2()
		{
			return positions.Count < 2 ? null : positions[1];
		}
		public Tile Tile1(Game game)
		{
			return positions.Count == 0 ? null : GameUtil.TileFor(game, positions[0]);
		}
		public Tile Tile2(Game game)
		{
			return positions.Count < 2 ? null : GameUtil.TileFor(game, positions[1]);
		}
		/// <summary>
		/// The present tiles, keeping the placement order.
		/// </summary>
		public List<Tile> Tiles(Game game)
		{
			List<Tile> tiles = new List<Tile>();
			Tile first = Tile1(game);
			Tile second = Tile2(game);
			if (first != null)
				tiles.Add(first);
			if (second != null)
				tiles.Add(second);
			return tiles;
		}

		/// <summary>
		/// The tiles of a data map, or none when there is no data map.
		/// </summary>
		public static List<Tile> Tiles(Game game, DataMap data)
		{
			return data == null ? new List<Tile>() : data.Tiles(game);
		}
	}
	
	// ---- CallersBane.Gameplay/Model/Player/TileValidationUtil.cs ----
	
	public static class TileValidationUtil
	{

		/// <summary>
		/// Verify the consistency of the model.<br/>
		/// For example: If action requires two tiles, the 2 tiles positions have to be non <i>null</i>
		/// or if action is only to be performed on tiles defined by the <code>selectableTiles</code>
		/// the validation tests the consistency.  Throws if a position is illegal.
		/// </summary>
		public static void Validate(Game game, SelectableTiles st, DataMap dataMap, TargetArea targetArea)
		{
			if (dataMap == null)
			{
				// No data is legal only when nothing was to be selected.
				if (!st.HasNoSelectable())
					throw new ArgumentException("The dataMap is null but it requires at least one tile position.");
				return;
			}
			// A tile set absent from the selectable tiles makes the matching position ignored and
			// returned as null, even if the data map holds one.
			Tile tile1 = Check(dataMap.Tile1(game), st.Tiles1());
			Tile tile2 = Check(dataMap.Tile2(game), st.Tiles2());
			// Sometimes the test cannot not be run or would need too much redundancy to be useful.
			// For example it would be theoretically interesting to verify
			// that both tiles come from the set of tiles defined by the ability
			// (if the selected ability has let the choice to the player through SelectableTiles).
			// But it is close to impossible to get back that information
			// without a specific declaration of which ability has which choice.
			if (tile1 != null && tile2 != null)
			{
				if (tile1.Equals(tile2))
					throw new IllegalActionException("The second tile is the same as the first.");
				// For a row-side target, the two tiles must be on different rows.
				if (targetArea == TargetArea.ROW_SIDE && tile1.Position.Row == tile2.Position.Row)
					throw new IllegalActionException("The second tile row is the same as the first.");
			}
		}

		public static bool ValidateNoThrow(Game game, SelectableTiles st, DataMap dataMap, TargetArea targetArea)
		{
			try
			{
				Validate(game, st, dataMap, targetArea);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}


		private static Tile Check(Tile tile, TileSet legit)
		{
			if (legit == null)
				return null;
			// A position that resolves to no tile fails here, as the tile set never contains null.
			if (!legit.Contains(tile))
				throw new IllegalActionException("A position (tile) is not among the allowed tiles.");
			return tile;
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/EvaluationWeights.cs ----
	namespace Planning
	{
		/// <summary>
		/// The parameters of the evaluation, kept together so a game can read the values the AI profile was
		/// configured with.
		/// </summary>
		public sealed class EvaluationWeights
		{
			/// <summary>
			/// The weight of a unit's health and attack.
			/// </summary>
			public const string UnitStats = "unitStats";
			/// <summary>The value of half the cost of a unit on the board.</summary>
			public const string UnitCost = "unitCost";
			/// <summary>The fraction of a poisoned unit lost.</summary>
			public const string Poisoned = "poisoned";
			/// <summary>The value of one point of idol health.</summary>
			public const string IdolHealth = "idolHealth";
			/// <summary>The value of having to destroy the idols to be dead, per idol.</summary>
			public const string IdolsToLose = "idolsToLose";
			/// <summary>The weight of the game having been won or lost outright.</summary>
			public const string Win = "win";
			/// <summary>The value of the damage the units could do to the unguarded idols.</summary>
			public const string LanePressure = "lanePressure";
			/// <summary>The value of one card kept in hand.</summary>
			public const string HandCard = "handCard";
			/// <summary>The value of the Output resources.</summary>
			public const string Output = "output";
			/// <summary>
			/// Beyond how many Output resources the extra goes flat.
			/// </summary>
			public const string OutputSaturation = "outputSaturation";
			/// <summary>The penalty per empty row, per card my opponent holds.</summary>
			public const string Exposure = "exposure";
			/// <summary>
			/// The value of a card in hand that could be played from the Output already on the board.
			/// </summary>
			public const string Castable = "castable";

			private readonly double[] values;

			private EvaluationWeights(double[] values)
			{
				this.values = values;
			}

			/// <summary>
			/// The value of a parameter, by its name.
			/// </summary>
			public double this[string name]
			{
				get
				{
					return values[IndexOf(name)];
				}
			}

			/// <summary>
			/// A copy of these weights with one parameter changed.
			/// </summary>
			public EvaluationWeights With(string name, double value)
			{
				// Weights are immutable: each change copies the array.
				double[] copy = (double[])values.Clone();
				copy[IndexOf(name)] = value;
				return new EvaluationWeights(copy);
			}

			/// <summary>
			/// The names and values, as text {@link #Parse} reads back.
			/// </summary>
			public override string ToString()
			{
				// Round-trip format with invariant culture so Parse reads back exactly the same
				// doubles.
				return string.Join(", ", AllNames.Select((n, i) => n + "=" + values[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
			}

			/// <summary>
			/// Weights from the {@link #ToString} text: pairs name=value, the missing ones keeping their
			/// default value.
			/// </summary>
			public static EvaluationWeights Parse(String text)
			{
				EvaluationWeights weights = Default;
				foreach (String part in (text ?? "").Split(','))
				{
					String[] pair = part.Split('=');
					// Pieces without exactly one '=' are skipped silently; an unknown name or a
					// bad number throws.
					if (pair.Length == 2)
						weights = weights.With(pair[0].Trim(), double.Parse(pair[1].Trim(), System.Globalization.CultureInfo.InvariantCulture));
				}
				return weights;
			}

			private static int IndexOf(String name)
			{
				int index = Array.IndexOf(AllNames, name);
				if (index < 0)
					throw new ArgumentException("Unknown weight: " + name, "name");
				return index;
			}

			private static readonly string[] AllNames = { UnitStats, UnitCost, Poisoned, IdolHealth, IdolsToLose, Win, LanePressure, HandCard, Output, OutputSaturation, Exposure, Castable };
			/// <summary>
			/// Must stay aligned, item by item, with AllNames.
			/// </summary>
			private static readonly double[] Defaults = { 1.5, 1.8, 0.4, 0.3, 1.0, 1000.0, 0.8, 0.6, 2.5, 10.0, 0.1, 1.0 };

			/// <summary>
			/// The current values, as the modules use them.
			/// </summary>
			public static EvaluationWeights Default { get; } = new EvaluationWeights((double[])Defaults.Clone());

			/// <summary>
			/// The parameters, in the order of the text form and of indexing.
			/// </summary>
			public static System.Collections.Generic.IReadOnlyList<string> Names { get; } = System.Array.AsReadOnly(AllNames);
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/GameStateKey.cs ----
	namespace Planning
	{
		/// <summary>
		/// The identity of a game position: what the players can do from it, no more.
		/// </summary>
		static class GameStateKey
		{
		public static string Of(Game game)
		{
			StringBuilder sb = new StringBuilder(256);
			// The position is identified by turn, phase, active colour and the sacrifice flag,
			// followed by both players.
			sb.Append(game.Turn).Append(game.PhaseType).Append(game.ActivePlayer.Color).Append(game.HasSacrificedThisTurn ? 'S' : '-');
			Append(sb, game.White);
			Append(sb, game.Black);
			return sb.ToString();
		}

		private static void Append(StringBuilder sb, Player p)
		{
			sb.Append('|');
			foreach (Card c in p.Hand.Cards)
			{
				sb.Append(c.Id).Append(',');
			}
			sb.Append('/');
			// Available and Output are written back to back with no separator between them.
			foreach (int j in p.Available.ToArray())
			{
				sb.Append(j).Append(',');
			}
			foreach (int j in p.Output.ToArray())
			{
				sb.Append(j).Append(',');
			}
			sb.Append('/');
			foreach (Idol id in p.Board.Idols)
			{
				sb.Append(id.Hp).Append(',');
			}
			foreach (Unit u in p.Board.Units())
			{
				// Each unit is recorded by card id, tile index, attack, countdown, health and
				// enchantment count; other enchantment details are not part of the key.
				sb.Append('/').Append(u.Card.Id).Append('@').Append(u.Tile().Position.Index).Append(':').Append(u.Ap()).Append(',').Append(u.Ac()).Append(',').Append(u.Hp()).Append(',').Append(u.EnchantmentRules().Count);
			}
		}
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/Plan.cs ----
	namespace Planning
	{
		/// <summary>
		/// A candidate turn: the actions, the value of the simulated end, and whether simulating stopped
		/// on a draw from the opponent's deck - in which case the draw must be settled for real before
		/// this plan may run.
		/// </summary>
		public sealed class Plan
		{
			public Plan(List<BattleAction> actions, double score, bool stopsAtDraw, String endKey)
			{
				Actions = actions;
				Score = score;
				StopsAtDraw = stopsAtDraw;
				EndKey = endKey;
			}

			public List<BattleAction> Actions { get; }
			public double Score { get; }
			public bool StopsAtDraw { get; }
			internal String EndKey { get; }
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/PlannerFactory.cs ----
	namespace Planning
	{
		public static class PlannerFactory
		{
			/// <summary>
			/// A searching planner.
			/// </summary>
			public static TurnPlanner CreatePlanner(EvaluationWeights weights = null, SearchBudget budget = null)
			{
				return new TurnPlanner(new PositionEvaluator(weights ?? EvaluationWeights.Default), budget ?? SearchBudget.Default, new StopwatchTimeSource());
			}

			/// <summary>
			/// The modules for an AI robot: the mulligan module plus the given planning module.
			/// </summary>
			public static AiModules CreateModules(TurnPlanner planner)
			{
				return new AiModules().Add(new MulliganAi()).Add(planner);
			}

			/// <summary>
			/// A complete robot with the searching planner.
			/// </summary>
			public static AiRobot CreateRobot(int profileId, AiDifficulty difficulty, TurnPlanner planner)
			{
				return new AiRobot(profileId, AiUtil.GetRobotFromDifficulty(difficulty), difficulty, CreateModules(planner));
			}
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/PlannerStats.cs ----
	namespace Planning
	{
		/// <summary>
		/// What the searching planner did, to be able to check that a configuration searches more than it
		/// thinks: how many plans, how many simulated actions, how many rollouts, and how long they took.
		/// </summary>
		public sealed class PlannerStats
		{
			public int Plans
			{
				get;
				internal set;
			}
			public long Evaluations
			{
				get;
				internal set;
			}
			public long Rollouts
			{
				get;
				internal set;
			}
			public int BudgetCutoffs
			{
				get;
				internal set;
			}
			/// <summary>
			/// Actions the rules refused while simulating a plan - the card is not castable, its target does
			/// not qualify, there is no room.
			/// </summary>
			public int SimulationErrors
			{
				get;
				internal set;
			}
			public long SearchMilliseconds
			{
				get;
				internal set;
			}
			public long RolloutMilliseconds
			{
				get;
				internal set;
			}

			public override String ToString()
			{
				// Guards the division when no plans ran; the per-plan figure is integer division.
				return Plans + " plans, " + Evaluations + " actions tried (" + (Plans == 0 ? 0 : Evaluations / Plans) + " a plan), " + Rollouts + " rollouts, " + BudgetCutoffs + " cut by the budget, " + SimulationErrors + " rule errors on copies; search " + SearchMilliseconds + " ms, rollouts " + RolloutMilliseconds + " ms";
			}
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/PositionEvaluator.cs ----
	namespace Planning
	{
		/// <summary>
		/// The value of a position, from one player's side.  What counts: what is on the board and its
		/// health, the idols left and the damage they could still take, the hand, the Output, the cards
		/// already playable from it, and - lightly - how exposed to the opponent's hand the side is.
		/// Configurable through <see cref="EvaluationWeights"/>.
		/// </summary>
		public sealed class PositionEvaluator : IPositionEvaluator
		{
			/// <summary>
			/// Rows with an idol on the opponent's side.
			/// </summary>
			private const int Rows = 5;
			/// <summary>
			/// The number of the opponent's idols to destroy to be dead.
			/// </summary>
			private const int IdolsToLose = 3;
			/// <summary>
			/// Beyond it, holding more cards is worth nothing.
			/// </summary>
			private const int MaxHandCounted = 7;

			private readonly double unitStats;
			private readonly double unitCost;
			private readonly double poisoned;
			private readonly double idolHealth;
			private readonly double idolsToLose;
			private readonly double win;
			private readonly double lanePressure;
			private readonly double handCard;
			private readonly double output;
			private readonly double outputSaturation;
			private readonly double exposure;
			private readonly double castable;

			/// <summary>
			/// From the <see cref="EvaluationWeights"/>.
			/// </summary>
			public PositionEvaluator(EvaluationWeights weights)
			{
				if (weights == null)
					throw new ArgumentNullException("weights");
				unitStats = weights[EvaluationWeights.UnitStats];
				unitCost = weights[EvaluationWeights.UnitCost];
				poisoned = weights[EvaluationWeights.Poisoned];
				idolHealth = weights[EvaluationWeights.IdolHealth];
				idolsToLose = weights[EvaluationWeights.IdolsToLose];
				win = weights[EvaluationWeights.Win];
				lanePressure = weights[EvaluationWeights.LanePressure];
				handCard = weights[EvaluationWeights.HandCard];
				output = weights[EvaluationWeights.Output];
				// Kept at 1 or more so OutputValue never divides by zero or turns negative.
				outputSaturation = Math.Max(1.0, weights[EvaluationWeights.OutputSaturation]);
				exposure = weights[EvaluationWeights.Exposure];
				castable = weights[EvaluationWeights.Castable];
			}

			public double Evaluate(Game game, PlayerColor side)
			{
				if (game == null)
					throw new ArgumentNullException("game");
				Player me = side == PlayerColor.WHITE ? game.White : game.Black;
				Player foe = side == PlayerColor.WHITE ? game.Black : game.White;
				List<Unit> myUnits = me.Units();
				List<Unit> foeUnits = foe.Units();
				bool meDead = DestroyedIdols(me) >= IdolsToLose;
				bool foeDead = DestroyedIdols(foe) >= IdolsToLose;
				// A decided game scores a flat plus or minus win and nothing else; when both sides
				// or neither side is dead, the normal difference of the two sides is used.
				if (meDead != foeDead)
					return foeDead ? win : -win;
				// Castable is scored for the evaluated side only, not subtracted for the opponent.
				return Side(me, myUnits, foeUnits, foe) - Side(foe, foeUnits, myUnits, me) + castable * Castable(me);
			}

			/// <summary>
			/// Output only matters through what it buys: each resource is worth a little less than the one
			/// before it, up to the saturation, and nothing beyond it.
			/// </summary>
			private double OutputValue(int total)
			{
				// Clamping first makes every total above the saturation score the same; the
				// constructor keeps the saturation at 1 or more so the divisor is never zero.
				double credited = Math.Min(total, outputSaturation);
				// Concave curve: the n-th resource adds 1 - (n-1)/saturation, so the slope falls
				// to 1/saturation at the cap. With the default saturation 10, 4 Output gives 4 -
				// 4*3/20 = 3.4, and 10 or more gives 10 - 10*9/20 = 5.5.
				return credited - credited * (credited - 1.0) / (2.0 * outputSaturation);
			}

			/// <summary>
			/// The cards in hand that could be played from the Output on the board, Pool aside.
			/// </summary>
			private static int Castable(Player player)
			{
				int[] pool = player.Output.ToArray();
				int poolTotal = pool.Sum();
				int castable = 0;
				foreach (Card card in player.Hand.Cards)
				{
					CardType t = card.Type;
					// Each colour the Output falls short on must be made up from pool[4]; the card
					// counts only if that slot covers the whole shortfall and the generic cost
					// fits in what the coloured costs leave. For example, with pool {0,2,0,0,1}
					// and costs Order 3, generic 0: lacking is 1, which pool[4] covers.
					int lacking = Math.Max(0, t.CostDecay - pool[0]) + Math.Max(0, t.CostOrder - pool[1]) + Math.Max(0, t.CostEnergy - pool[2]) + Math.Max(0, t.CostGrowth - pool[3]);
					// Can go negative when the coloured costs exceed the whole pool; any positive
					// generic cost then fails the check.
					int left = poolTotal - (t.CostDecay + t.CostOrder + t.CostEnergy + t.CostGrowth);
					if (lacking <= pool[4] && t.CostGeneric <= left)
						castable++;
				}
				return castable;
			}

			private double Side(Player player, List<Unit> units, List<Unit> enemyUnits, Player enemy)
			{
				double value = 0;
				foreach (Unit u in units)
				{
					value += UnitValue(u);
				}
				value += IdolValue(player);
				value += lanePressure * Pressure(units, enemyUnits, enemy.Board.Idols);
				value += handCard * Math.Min(player.Hand.Count, MaxHandCounted);
				value += output * OutputValue(player.Output.Total());
				// The penalty grows with both the player's empty idol rows and the opponent's
				// hand, each hand counted up to MaxHandCounted.
				value -= exposure * OpenRows(player, units) * Math.Min(enemy.Hand.Count, MaxHandCounted);
				return value;
			}

			/// <summary>
			/// What a unit is worth: how much it hits with - weighted by how soon - what it can still lose,
			/// and what spending it costs to replace.
			/// </summary>
			public double UnitValue(Unit unit)
			{
				if (unit == null)
					throw new ArgumentNullException("unit");
				int hp = unit.Hp();
				if (hp <= 0)
					return 0;
				CardType type = unit.Card.Type;
				// A unit that cannot attack, or whose countdown is disabled, contributes health
				// only.
				double attack = unit.HasAttackRule() && unit.AcEnabled() ? unit.Ap() * Urgency(unit.Ac()) : 0;
				// Capped at 1 so healing above the card's base health does not raise the cost
				// share; Math.Max keeps a base health of 0 from dividing by zero.
				double health = Math.Min(1.0, (double)hp / Math.Max(1, type.Hp));
				double cost = type.CostDecay + type.CostOrder + type.CostEnergy + type.CostGrowth;
				double value = unitStats * (hp + attack) + unitCost * cost * health;
				// A poisoned unit loses a fraction of its value.
				if (unit.EnchantmentRules().Any(e => e is IPoisonEnchantment))
					value *= 1.0 - poisoned;
				return value;
			}

			/// <summary>
			/// How much the AC counts for: a unit about to attack counts fully, one that attacks later
			/// counts for less the longer it waits.
			/// </summary>
			private static double Urgency(int countdown)
			{
				// A countdown of 0 or 1 counts fully; 2 counts half, 4 a quarter.
				return countdown <= 1 ? 1.0 : 1.0 / countdown;
			}

			private double IdolValue(Player player)
			{
				IReadOnlyList<Idol> idols = player.Board.Idols;
				double total = 0;
				List<int> health = new List<int>(idols.Count);
				foreach (Idol i in idols)
				{
					// Negative health is floored at 0 so an overkilled idol does not drag the
					// total below a destroyed one.
					int hp = Math.Max(0, i.Hp);
					health.Add(hp);
					total += hp;
				}
				health.Sort();
				// The list is sorted ascending, so this sums the IdolsToLose weakest idols, the
				// ones that must fall to lose; e.g. health {10,2,0,7,5} credits 0+2+5 = 7.
				double top = health.Take(IdolsToLose).Sum();
				return idolHealth * total + idolsToLose * top;
			}

			/// <summary>
			/// Damage the units could still do to the opponent idols: attack power times how soon, against
			/// the health left - idols whose row holds an opposing unit count for nothing.
			/// </summary>
			private static double Pressure(List<Unit> units, List<Unit> enemyUnits, IReadOnlyList<Idol> enemyIdols)
			{
				bool[] guarded = new bool[Rows];
				foreach (Unit e in enemyUnits)
				{
					// Any enemy unit in a row blocks the whole row's pressure; indexing assumes
					// rows lie in 0..Rows-1.
					guarded[e.Tile().Position.Row] = true;
				}
				double[] power = new double[Rows];
				foreach (Unit u in units)
				{
					int row = u.Tile().Position.Row;
					if (!guarded[row] && u.HasAttackRule() && u.AcEnabled())
						power[row] += u.Ap() * Urgency(u.Ac());
				}
				double damage = 0;
				for (int row = 0; row < Rows; row++)
				{
					// Indexed by row, so the idol list must hold at least Rows entries in row
					// order.
					Idol idol = enemyIdols[row];
					if (!idol.IsDestroyed())
						damage += Math.Min(power[row], idol.Hp);
				}
				return damage;
			}

			/// <summary>
			/// The rows without a unit of the player, among those that still have their idol.
			/// </summary>
			private static int OpenRows(Player player, List<Unit> units)
			{
				bool[] occupied = new bool[Rows];
				foreach (Unit u in units)
				{
					occupied[u.Tile().Position.Row] = true;
				}
				int open = 0;
				for (int row = 0; row < Rows; row++)
				{
					if (!occupied[row] && !player.Board.Idols[row].IsDestroyed())
						open++;
				}
				return open;
			}

			private static int DestroyedIdols(Player player)
			{
				return player.Board.Idols.Count(i => i.IsDestroyed());
			}
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/SearchBudget.cs ----
	namespace Planning
	{
		/// <summary>
		/// The bounds of one planning run: simulated actions, beam width and depth, rollout length, and how
		/// long the opponent's replies may spend on their own search.
		/// </summary>
		public sealed class SearchBudget
		{
			/// <summary>
			/// Zero for no time bound at all, so that the moves played do not depend on the machine they
			/// run on.
			/// </summary>
			public long MaxMilliseconds { get; set; }
		public int MaxEvaluations { get; set; } = 1500;
		public int BeamWidth { get; set; } = 6;
		public int MaxDepth { get; set; } = 12;
		public int RolloutTurns { get; set; } = 4;
		/// <summary>
		/// Defaults to 0, and MaxMilliseconds to 0, meaning no time bound.
		/// </summary>
		public int OpponentReplyEvaluations { get; set; }

		public static SearchBudget Default
		{
			get
			{
				// A new instance each time, so callers may change it without affecting others.
				return new SearchBudget();
			}
		}

		/// <summary>
		/// A copy of this budget, bounds included.
		/// </summary>
		public SearchBudget Copy()
		{
			// A shallow copy is enough, since every field is a value type.
			return (SearchBudget)this.MemberwiseClone();
		}

		/// <summary>
		/// The accounting of a summary: "evaluations 1500, 9000 ms, beam 6, depth 12, rollout turns 4,
		/// reply 0".
		/// </summary>
		public override String ToString()
		{
			return "evaluations " + MaxEvaluations + (MaxMilliseconds > 0 ? ", " + MaxMilliseconds + " ms" : "") + ", beam " + BeamWidth + ", depth " + MaxDepth + ", rollout turns " + RolloutTurns + ", reply " + OpponentReplyEvaluations;
		}
		}
	}
	
	// ---- CallersBane.Gameplay/Planning/StopwatchTimeSource.cs ----
	namespace Planning
	{
		/// <summary>
		/// The time given by the system clock: the composition-root side of <see cref="ITimeSource"/>.
		/// </summary>
		public sealed class StopwatchTimeSource : ITimeSource
		{
			private readonly System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

			public long NowMilliseconds
			{
				get
				{
					return stopwatch.ElapsedMilliseconds;
				}
			}
		}
	}
}
