/*
 * Modifier rules take a value such as AP, HP, AC, damage or selectability and change it for a
 * given ModifierType and target unit. A ModifierRule is bound to a game and a source unit or
 * player through Init. Init must run before AppliesTo or Modify, because it fills in the unit, the
 * player and the cached self-modifier flag. The two-argument AppliesTo checks self scope, the
 * Types set, whether the source was removed, and then the subclass predicate; only after that does
 * Modify turn the incoming value into a new one. And, Or, Not and Identity combine target
 * predicates, and Modifier pairs one target with one action, passing Init down to both.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CallersBane.Gameplay
{
    /// <summary>
    /// Shared type sets that Types() overrides return. Each is a single static HashSet instance, so
    /// changing one would change what every rule that returns it reports.
    /// </summary>
    public static class ModifierTypes
    {
        /// <summary>
        /// Builds a new set from the arguments, so duplicates collapse: Of(AP, AP) holds one
        /// element.
        /// </summary>
        public static HashSet<ModifierType> Of(params ModifierType[] types)
        {
            return new HashSet<ModifierType>(types);
        }

        public static readonly HashSet<ModifierType> OnlyAp = Of(ModifierType.AP);
        public static readonly HashSet<ModifierType> OnlyHp = Of(ModifierType.HP);
        public static readonly HashSet<ModifierType> ApHp = Of(ModifierType.AP, ModifierType.HP);
        public static readonly HashSet<ModifierType> OnlyAc = Of(ModifierType.AC);
        public static readonly HashSet<ModifierType> OnlyDamage = Of(ModifierType.DAMAGE);
        public static readonly HashSet<ModifierType> OnlySelectable = Of(ModifierType.SELECTABLE);
        public static readonly HashSet<ModifierType> Targetable = Of(ModifierType.SELECTABLE, ModifierType.AFFECTABLE);
        public static readonly HashSet<ModifierType> OnlySubTypes = Of(ModifierType.SUBTYPES);
        public static readonly HashSet<ModifierType> OnlyDominion = Of(ModifierType.DOMINION);
        public static readonly HashSet<ModifierType> OnlyAbilityUsage = Of(ModifierType.ABILITY_USAGE);
    }

    /// <summary>
    /// Extra context passed to Modify as ModifierAttributes; it holds the ability rule being
    /// evaluated.
    /// </summary>
    public sealed class AbilityAttr : ModifierAttributes
    {
        public readonly AbilityRule Rule;

        public AbilityAttr(AbilityRule rule)
        {
            Rule = rule;
        }
    }

    public sealed class BaseAcAttr : ModifierAttributes
    {
        public readonly bool IsReset;

        public BaseAcAttr(bool isReset)
        {
            IsReset = isReset;
        }
    }

    /// <summary>
    /// Context for damage evaluation. ReduceDamage, Resistance and WingsArmorModifier read
    /// DamageType to decide whether the damage bypasses their reduction.
    /// </summary>
    public sealed class DamageAttr : ModifierAttributes
    {
        public readonly Unit Attacker;
        public readonly DamageType DamageType;
        /// <summary>
        /// The constructor does not set this, so it stays zero until a caller assigns it.
        /// </summary>
        public int DamageAmountBeforeAbsorption; // Used if the receiving unit wants to reflect this damage.

        public DamageAttr(Unit attacker, DamageType damageType)
        {
            Attacker = attacker;
            DamageType = damageType;
        }
    }

    /// <summary>
    /// SelectableModifier and AffectableModifier cast their attr to this type, and
    /// SelectableByOwnerModifier compares against Rule.Player().
    /// </summary>
    public sealed class SelectableAttr : ModifierAttributes
    {
        public readonly SelectableTileRule Rule;

        public SelectableAttr(SelectableTileRule rule)
        {
            Rule = rule;
        }
    }


    /// <summary>
    /// Integer counters keyed by an enum-like struct, kept in a sorted map so iteration follows key
    /// order. Counts can fall to zero or below; Has treats only values of 1 or more as present.
    /// </summary>
    public class EnumValue<T> where T : struct, IComparable
    {
        protected readonly SortedDictionary<T, int> map = new SortedDictionary<T, int>();

        /** Increases the value of key by amount (default = 1). */
        public int Inc(T key, int amount = 1)
        {
            // A missing key starts at zero, so Inc(k, 2) on an empty map stores and returns 2.
            int newValue = Get(key) + amount;
            Set(key, newValue);
            return newValue;
        }

        /** Decreases the value of key by amount (default = 1). */
        public int Dec(T key, int amount = 1)
        {
            // Works by negating amount and calling Inc. Dec on a missing key stores -1, and Has
            // stays false until two Inc calls bring the count back to 1.
            return Inc(key, -amount);
        }


        public void Set(T key, int value)
        {
            // Adds the key or overwrites its count without looking at the old value.
            map[key] = value;
        }

        /** Returns the stored value for key. A missing key gives zero. */
        public int Get(T key)
        {
            int value;
            return map.TryGetValue(key, out value) ? value : 0;
        }

        /** Key has value by one or more. */
        public bool Has(T key)
        {
            return Get(key) >= 1;
        }
    }


    /** Values are 1 or more, eg you enable a subtype by doing Inc(subType). */
    public sealed class SubTypesValue : EnumValue<SubType>
    {
        /// <summary>
        /// Each listed subtype starts at 1. A repeated entry is set to 1 again rather than counted
        /// twice.
        /// </summary>
        public SubTypesValue(IEnumerable<SubType> subTypes)
        {
            foreach (var subType in subTypes)
                Set(subType, 1);
        }

        /* Returns a copy of copy. */
        public SubTypesValue(SubTypesValue copy)
        {
            // Copies the counts entry by entry into this instance's own map, so a later Inc or Dec
            // on the copy leaves the source unchanged.
            foreach (var kv in copy.map)
                map[kv.Key] = kv.Value;
        }

        /** True if t's value is 1 or more. */
        public bool IsSubType(SubType t)
        {
            return Has(t);
        }

        public SortedSet<SubType> SubTypes()
        {
            // Leaves out keys whose count is zero or below, for example a subtype granted once and
            // then removed with Dec. The result is sorted by key.
            return new SortedSet<SubType>(map.Where((kv) => kv.Value >= 1).Select((kv) => kv.Key));
        }
    }


    /** Extend to create a Modifier. */
    public abstract class ModifierRule : Rule
    {
        /// <summary>
        /// Source unit. It is null when the rule is bound only to a player through Init(Player).
        /// </summary>
        private Unit unit;
        /// <summary>
        /// Owning player. Init takes it from the unit, or Init(Player) assigns it directly.
        /// </summary>
        private Player player;
        private readonly int compareKey;
        /// <summary>
        /// Cached from IsSelfModifier() at the end of Init; AppliesTo and ApplyAfterRemoval read
        /// this copy rather than recomputing it.
        /// </summary>
        private bool isSelfModifier;

        protected ModifierRule()
        {
            // Late rules sort after plain ones and early rules before them: ILateEvaluation gives
            // 1, IEarlyEvaluation gives -1, and anything else gives 0. A class implementing both
            // gets 1 because the late check comes first. The check uses the runtime type, so it
            // works from this base constructor.
            compareKey = this is ILateEvaluation ? 1 : (this is IEarlyEvaluation ? -1 : 0);
        }

        /// <summary>
        /// Binds immediately; unit must not be null because its Game is read.
        /// </summary>
        protected ModifierRule(Unit unit)
            : this()
        {
            Init(unit.Game, unit);
        }

        /// <summary>
        /// Binds to a player with no source unit. The shared Init leaves player alone when the unit
        /// is null, so the player is assigned afterwards here. Returns this so calls can be
        /// chained.
        /// </summary>
        public ModifierRule Init(Player p)
        {
            Init(p.Game, null);
            player = p;
            return this;
        }

        public ModifierRule Init(Unit u)
        {
            Init(u.Game, u);
            return this;
        }

        /// <summary>
        /// Overrides must call base.Init so that Game, unit, player and the self flag are all set.
        /// When u is null this method leaves player as it was.
        /// </summary>
        public virtual void Init(Game game, Unit u)
        {
            this.Game = game;
            this.unit = u;
            if (u != null)
                this.player = u.Player();
            // Runs last so that the flag is computed once unit and player are in place.
            isSelfModifier = IsSelfModifier();
        }

        /** Used for sorting the modifier rules against themselves. */
        public int CompareKey
        {
            get { return compareKey; }
        }

        /** Returns types this Modifier affects. */
        public abstract HashSet<ModifierType> Types();

        /** Tells if this modifier should always update the client. */
        public bool UpdateClientIfRemoved()
        {
            return false;
        }

        /** True if this modifier should apply its effect, even after the source unit has been removed,
		  * ie, should yield the opposite result to (source.isRemoved() && !modifier.applyAfterRemoval). */
        public bool ApplyAfterRemoval()
        {
            // Only self modifiers keep applying after their source unit is removed.
            return isSelfModifier;
        }

        /** Is this Modifier applicable to the given AP/HP/AC/etc modifier type, and over the given target? */
        public bool AppliesTo(ModifierType type, Unit other)
        {
            // A self modifier rejects any unit other than its source before the type set is
            // checked. Next, a removed source is excluded unless the rule is a self modifier. Only
            // then does the subclass predicate run. For example, a SelfModifier whose unit was
            // removed still passes the removal check, because ApplyAfterRemoval returns the cached
            // self flag.
            if (isSelfModifier && other != unit) return false;
            if (!Types().Contains(type)) return false;
            if (unit != null && unit.IsRemoved() && !ApplyAfterRemoval()) return false;
            return this.AppliesTo(other);
        }

        /** True if the Unit param is applicable (to be modified). */
        public abstract bool AppliesTo(Unit other);

        /// <summary>
        /// Integer path for AP, HP, AC, damage and selectability. It receives the running value and
        /// returns the new one.
        /// </summary>
        public abstract int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val);

        /// <summary>
        /// Object entry point. It unboxes an int and forwards it to the int overload; any other
        /// value throws InvalidOperationException. Rules with non-int values, such as
        /// SubTypesModifier, override this.
        /// </summary>
        public virtual object Modify(Unit other, ModifierType type, ModifierAttributes attr, object val)
        {
            int i;
            if (val is int)
                i = (int)val;
            else
                throw new InvalidOperationException("T must be Integer if not T modify(T) is overridden");

            return Modify(other, type, attr, i);
        }


        protected Player Player()
        {
            return player;
        }

        public Unit Unit()
        {
            return unit;
        }

        /// <summary>
        /// Needs a source unit; on a player-bound rule Unit() is null.
        /// </summary>
        protected Tile Tile()
        {
            return this.Unit().Tile();
        }

        protected Board Board()
        {
            // Reads the board through the player, so the rule must have been bound first.
            return player.Board;
        }

        protected bool IsSelf(Unit p)
        {
            // Calls Equals on the source unit, so it needs a bound unit.
            return Unit().Equals(p);
        }

        public bool IsFriend(Unit p)
        {
            // Two units are friends when their owning players are the same reference. IsOpponent
            // is simply the negation.
            return object.ReferenceEquals(p.Player(), player);
        }

        public bool IsOpponent(Unit p)
        {
            return !IsFriend(p);
        }

        public virtual bool IsSelfModifier()
        {
            return false;
        }
    }

    /** Applies the supplied amount to the source target if alive (or appliesAfterRemoval is set). */
    public abstract class SelfModifier : ModifierRule
    {
        protected SelfModifier()
        {
        }

        protected SelfModifier(Unit p)
            : base(p)
        {
        }

        /// <summary>
        /// Because of the self flag, the two-argument AppliesTo only reaches this check for the
        /// source unit itself.
        /// </summary>
        public override bool AppliesTo(Unit p)
        {
            return IsSelf(p);
        }

        public override bool IsSelfModifier()
        {
            return true;
        }
    }

    /** Implementing rules should check if their parent unit equals supplied (first parameter). */
    public abstract class SelectableModifier : ModifierRule
    {
        protected SelectableModifier()
        {
        }

        protected SelectableModifier(Unit unit)
            : base(unit)
        {
        }

        protected abstract bool IsSelectable(Unit other, SelectableAttr attr);

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlySelectable;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            // A zero value stays 0, so a selectable modifier can keep or clear selectability but
            // never grant it. For example, val 1 with IsSelectable false gives 0, and val 0 gives
            // 0 whatever IsSelectable returns.
            return (val == 0) ? 0 : (IsSelectable(other, (SelectableAttr)attr) ? 1 : 0);
        }
    }

    public abstract class AffectableModifier : ModifierRule
    {
        protected AffectableModifier()
        {
        }

        protected AffectableModifier(Unit unit)
            : base(unit)
        {
        }

        protected abstract bool IsAffectable(SelectableAttr attr);

        public override HashSet<ModifierType> Types()
        {
            // Applies to both SELECTABLE and AFFECTABLE evaluations.
            return ModifierTypes.Targetable;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            // Same zero rule as SelectableModifier; here the target unit is not passed to the
            // predicate.
            return (val == 0) ? 0 : (IsAffectable((SelectableAttr)attr) ? 1 : 0);
        }
    }

    /** Behaves as a predicate for ModifierRule (has no extra data). */
    public abstract class ModifierTarget : ModifierRule
    {
        /// <summary>
        /// Targets are used only through AppliesTo; asking one for types or a modified value throws
        /// InvalidOperationException.
        /// </summary>
        public override HashSet<ModifierType> Types()
        {
            throw new InvalidOperationException("ModifierTarget.types shouldn't be called!");
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            throw new InvalidOperationException("ModifierTarget.modify shouldn't be called!");
        }
    }

    /** Cannot be nested. True iff all targets are true. */
    public sealed class And : ModifierTarget
    {
        private readonly List<ModifierRule> targets; // Processed in order.

        public And(params ModifierRule[] targets)
        {
            this.targets = targets.ToList();
        }

        /// <summary>
        /// Binds every child to the same game and source unit, so the children can call Unit(),
        /// Player() and IsFriend.
        /// </summary>
        public override void Init(Game game, Unit unit)
        {
            base.Init(game, unit);
            foreach (ModifierRule t in targets)
                t.Init(game, unit);
        }

        /** True if all targets are true, processed in order. */
        public override bool AppliesTo(Unit other)
        {
            // Calls the one-argument AppliesTo on each child, so child type sets and removal
            // checks are not consulted. Evaluation stops at the first false, and an empty list
            // gives true.
            return targets.All(t => t.AppliesTo(other));
        }

        public override bool IsSelfModifier()
        {
            // One self child makes the whole conjunction self-only, because every match has to
            // pass that child.
            return targets.Any(t => t.IsSelfModifier());
        }
    }

    /** Cannot be nested. True if any target is true. */
    public sealed class Or : ModifierTarget
    {
        private readonly List<ModifierRule> targets; // Processed in order.

        public Or(params ModifierRule[] targets)
        {
            this.targets = targets.ToList();
        }

        public override void Init(Game game, Unit unit)
        {
            base.Init(game, unit);
            foreach (ModifierRule t in targets)
                t.Init(game, unit);
        }

        /** True if any of targets is true, processed in order. */
        public override bool AppliesTo(Unit other)
        {
            // Evaluation stops at the first true, and an empty list gives false.
            return targets.Any(t => t.AppliesTo(other));
        }

        public override bool IsSelfModifier()
        {
            // The disjunction counts as self only when every branch is self. An empty list counts
            // as self, because All is true on an empty sequence.
            return targets.All(t => t.IsSelfModifier());
        }
    }

    /** Nested if wanted, cannot be nested in or/and/etc. */
    public sealed class Not : ModifierTarget
    {
        private readonly ModifierRule rule;

        public Not(ModifierRule rule)
        {
            this.rule = rule;
        }

        public override void Init(Game game, Unit unit)
        {
            base.Init(game, unit);
            rule.Init(game, unit);
        }

        /** True if wrapped target is false. */
        public override bool AppliesTo(Unit other)
        {
            // Does not override IsSelfModifier, so a negated self target is not treated as self.
            return !rule.AppliesTo(other);
        }
    }

    /** Eg reapply the same condition over again in different contexts. */
    public class Identity : ModifierTarget
    {
        private readonly ModifierRule rule;

        public Identity(ModifierRule rule)
        {
            this.rule = rule;
        }

        public override void Init(Game game, Unit unit)
        {
            base.Init(game, unit);
            rule.Init(game, unit);
        }

        public override bool AppliesTo(Unit other)
        {
            return rule.AppliesTo(other);
        }

        public override bool IsSelfModifier()
        {
            return rule.IsSelfModifier();
        }
    }

    /// <summary>
    /// Actions supply only Modify; their Types and AppliesTo throw, so a wrapper has to answer
    /// those.
    /// </summary>
    public abstract class ModifierAction : ModifierRule
    {
        public override HashSet<ModifierType> Types()
        {
            throw new InvalidOperationException("Unused!");
        }

        public override bool AppliesTo(Unit other)
        {
            throw new InvalidOperationException("Unused!");
        }
    }

    /** Extend to create one-off Modifiers, eg AP/HP of a certain possibly dynamic value.
	  * Can wrap actions/targets/ModifierTypes to construct stuff on the fly. */
    public class Modifier : ModifierRule
    {
        /// <summary>
        /// Pairs an action with an explicit type set, so the action does not need to declare Types
        /// itself. Only Types and the object Modify are meaningful here.
        /// </summary>
        private sealed class ModifierTypeAction : ModifierRule
        {
            private readonly HashSet<ModifierType> modifierTypes;
            private readonly ModifierRule action;

            public ModifierTypeAction(HashSet<ModifierType> modifierTypes, ModifierRule action)
            {
                this.modifierTypes = modifierTypes;
                this.action = action;
            }

            public override void Init(Game game, Unit unit)
            {
                action.Init(game, unit);
                base.Init(game, unit);
            }

            public override HashSet<ModifierType> Types()
            {
                return modifierTypes;
            }

            public override bool AppliesTo(Unit other)
            {
                throw new InvalidOperationException("Not used for ModifierTypeAction");
            }

            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                throw new InvalidOperationException("Not used for ModifierTypeAction");
            }


            /// <summary>
            /// Forwards the object value unchanged, so a non-int action such as a SubTypesModifier
            /// receives its own value type.
            /// </summary>
            public override object Modify(Unit other, ModifierType type, ModifierAttributes attr, object val)
            {
                return action.Modify(other, type, attr, val);
            }
        }

        private readonly ModifierRule action;
        private readonly ModifierRule appliesTo;

        public Modifier(ModifierRule appliesTo, ModifierRule action)
        {
            this.action = action;
            this.appliesTo = appliesTo;
        }

        /// <summary>
        /// Wraps the single type in a fresh set built by Of.
        /// </summary>
        public Modifier(ModifierRule appliesTo, ModifierType modifierType, ModifierRule action)
            : this(appliesTo, new ModifierTypeAction(ModifierTypes.Of(modifierType), action))
        {
        }

        public Modifier(ModifierRule appliesTo, HashSet<ModifierType> modifierTypes, ModifierRule action)
            : this(appliesTo, new ModifierTypeAction(modifierTypes, action))
        {
        }

        public override HashSet<ModifierType> Types()
        {
            // Types come from the action, so with the two-argument constructor the action itself
            // answers Types().
            return action.Types();
        }

        public override void Init(Game game, Unit unit)
        {
            // Binds the target and the action to the same game and unit, then itself; base.Init
            // then caches the self flag taken from appliesTo.
            appliesTo.Init(game, unit);
            action.Init(game, unit);
            base.Init(game, unit);
        }

        public override bool AppliesTo(Unit other)
        {
            // Applicability comes entirely from the target predicate. ModifierRule's type and
            // removal checks still run first in the two-argument AppliesTo.
            return appliesTo.AppliesTo(other);
        }

        /// <summary>
        /// Sealed and throwing, so every value goes through the object overload to the action.
        /// </summary>
        public sealed override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            throw new InvalidOperationException("Not used for Modifier");
        }

        public override object Modify(Unit other, ModifierType type, ModifierAttributes attr, object val)
        {
            return action.Modify(other, type, attr, val);
        }

        public override bool IsSelfModifier()
        {
            return appliesTo.IsSelfModifier();
        }

        protected static ModifierTarget AndOf(params ModifierRule[] targets)
        {
            return new And(targets);
        }

        protected static ModifierTarget OrOf(params ModifierRule[] targets)
        {
            return new Or(targets);
        }

        protected static ModifierTarget NotOf(ModifierRule target)
        {
            return new Not(target);
        }
    }

    /// <summary>
    /// Adds its amount to its own unit's HP. Modify reads the field on each call, so SetAmount
    /// takes effect at the next evaluation; for example, val 3 with amount -1 gives 2.
    /// </summary>
    public class IncHp : SelfModifier
    {
        private int amount;

        public IncHp(int amount)
        {
            this.amount = amount;
        }

        public IncHp(Unit unit, int amount)
            : base(unit)
        {
            this.amount = amount;
        }

        public void SetAmount(int a)
        {
            amount = a;
        }

        public int Amount()
        {
            return amount;
        }

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyHp;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            return val + amount;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            // Adds the signed amount to the description arguments before the base class adds its
            // own.
            descBuilder.SignedAmount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    /// <summary>
    /// AP counterpart of IncHp; StripedFangbear and Varas build on it.
    /// </summary>
    public class IncAp : SelfModifier
    {
        private int amount;

        public IncAp(int amount)
        {
            this.amount = amount;
        }

        public IncAp(Unit unit, int amount)
            : base(unit)
        {
            this.amount = amount;
        }

        public void SetAmount(int a)
        {
            amount = a;
        }

        public int Amount()
        {
            return amount;
        }

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyAp;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            return val + amount;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.SignedAmount(amount);
            base.SetDescArgs(descBuilder);
        }
    }
}
