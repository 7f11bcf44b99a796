/*
 * Concrete card rules built on the modifier framework: self modifiers that cap or reduce incoming
 * damage, aura rules that raise the AP, HP or AC of other units, subtype grants, and target
 * predicates for building Modifier instances. The damage modifiers implement ILateEvaluation,
 * giving them CompareKey 1, and each checks DamageTypes for a bypass before reducing the value.
 * Target classes only decide AppliesTo relative to their bound source unit;
 * FriendlyCreaturesOnSameRow shows them combined with And and Not.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace CallersBane.Gameplay
{
    /// <summary>
    /// Caps damage to the source at reduceTo, which is 1 by default: 5 becomes 1 and 0 stays 0. An
    /// attr that is not a DamageAttr is still capped; only a damage type that bypasses reduction is
    /// left unchanged.
    /// </summary>
    public class ReduceDamage : SelfModifier, ILateEvaluation
    {
        private readonly int reduceTo;

        public ReduceDamage()
        {
            reduceTo = 1;
        }

        public ReduceDamage(Unit unit, int reduceTo)
            : base(unit)
        {
            this.reduceTo = reduceTo;
        }

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyDamage;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            if (attr is DamageAttr && DamageTypes.BypassReduction(((DamageAttr)attr).DamageType))
                return val;

            return Math.Min(val, reduceTo);
        }
    }


    public class Resistance : SelfModifier, ILateEvaluation
    {
        private readonly int armor;

        public Resistance(int armor)
        {
            this.armor = armor;
        }

        public Resistance(Unit unit, int armor)
            : base(unit)
        {
            this.armor = armor;
        }

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyDamage;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            // Casts attr directly to DamageAttr, so damage has to be evaluated with a DamageAttr.
            // With armor 2, 5 becomes 3 and 1 becomes 0 rather than -1.
            if (DamageTypes.BypassMagicResistance(((DamageAttr)attr).DamageType))
                return val;

            return Math.Max(0, val - armor);
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(armor);
            base.SetDescArgs(descBuilder);
        }
    }

    /// <summary>
    /// Fixed-armor variants: Resistance1 subtracts 1 and Resistance2 subtracts 2.
    /// </summary>
    public class Resistance1 : Resistance
    {
        public Resistance1()
            : base(1)
        {
        }
    }

    public class Resistance2 : Resistance
    {
        public Resistance2()
            : base(2)
        {
        }
    }
    

    public class RighteousPartisan : UnitEnterBoardRule
    {
        /// <summary>
        /// On entering the board, draws one card for the owner if IsEnabled holds; otherwise it
        /// returns no effects.
        /// </summary>
        public override List<Effect> OnEnter()
        {
            return IsEnabled(this.Unit())
				? this.Unit().Player().DrawCards(1)
				: new List<Effect>();
        }

        public static bool IsEnabled(Unit u)
        {
            // True when the owner has no more units than the opponent: 3 against 3 draws a card, 4
            // against 3 does not.
            return u.Player().Units().Count <= GameUtil.OpponentFor(u).Units().Count;
        }
    }

    public class RoyalBanner : ModifierRule
    {
        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyAc;
        }

        /// <summary>
        /// Gives AC +2 to every non-Human unit except the source. There is no friend check, so
        /// units on both sides qualify.
        /// </summary>
        public override bool AppliesTo(Unit p)
        {
            return !p.IsSubType(SubType.Human) && !IsSelf(p);
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            return val + 2;
        }
    }

    public class SelectableByOwnerModifier : SelectableModifier
    {
        public SelectableByOwnerModifier()
        {
        }

        public SelectableByOwnerModifier(Unit unit)
            : base(unit)
        {
        }

        protected override bool IsSelectable(Unit other, SelectableAttr attr)
        {
            // Selection is kept only when the unit's owner equals the player of the selecting
            // rule. Together with SelectableModifier's zero rule, this clears selection by anyone
            // else and never grants it.
            return other.Player().Equals(attr.Rule.Player());
        }

        public override bool AppliesTo(Unit other)
        {
            return IsSelf(other);
        }
    }

    public class ShrineIncHp : ModifierRule
    {
        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyHp;
        }

        public override bool AppliesTo(Unit p)
        {
            // Gives +1 HP to every friendly unit except the source.
            return IsFriend(p) && !IsSelf(p);
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            return val + 1;
        }
    }

    public class Squire : Modifier
    {
        /// <summary>
        /// Gives the Knight subtype to friendly creatures on the source's row, excluding the
        /// source. It uses the two-argument Modifier, so AddSubType supplies the types.
        /// </summary>
        public Squire()
            : base(new FriendlyCreaturesOnSameRow(), new AddSubType(SubType.Knight))
        {
        }
    }

    public class StagHeartModifier : SelfModifier
    {
        /// <summary>
        /// Same members as ModifierTypes.ApHp, but a separate instance.
        /// </summary>
        private static readonly HashSet<ModifierType> types =
            ModifierTypes.Of(ModifierType.AP, ModifierType.HP);

        public StagHeartModifier()
        {
        }

        public StagHeartModifier(Unit unit)
            : base(unit)
        {
        }

        public override HashSet<ModifierType> Types()
        {
            return types;
        }

        /// <summary>
        /// Counts StagHeart enchantment rules on every unit of the source's owner, including the
        /// source. For example, two units with one StagHeart each give +2 to both AP and HP.
        /// </summary>
        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            var staghearts = 0;
            foreach (var unit in this.Unit().Player().Units())
                foreach (var rule in unit.EnchantmentRules())
                    if (rule is StagHeart)
                        staghearts++;

            return val + staghearts;
        }
    }

    public class StripedFangbear : IncAp
	{
		public StripedFangbear()
			: base(3)
		{
		}

		/// <summary>
		/// Replaces the plain self check: the +3 AP applies only while IsEnabled holds for the
		/// source.
		/// </summary>
		public override bool AppliesTo(Unit p)
		{
			return IsSelf(p) && IsEnabled(p);
		}

		public static bool IsEnabled(Unit u)
		{
			// True while the opponent controls at least one Human unit.
			return !GameUtil.OpponentFor(u).UnitFilter().SubType(SubType.Human).IsEmpty();
		}
	}

    public class StructureIncHp : ModifierRule
    {
        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyHp;
        }

        public override bool AppliesTo(Unit p)
        {
            // Gives +1 HP to friendly structures other than the source.
            return IsFriend(p) && !IsSelf(p) && p.Card.IsStructure();
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            return val + 1;
        }
    }


    public abstract class SubTypesModifier : ModifierRule
    {
        public SubTypesModifier()
        {
        }

        public SubTypesModifier(Unit unit)
            : base(unit)
        {
        }

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlySubTypes;
        }

        /// <summary>
        /// The int path is sealed off. Subtype values go through the object overload, which casts
        /// to SubTypesValue, so a value of another type throws InvalidCastException.
        /// </summary>
        public sealed override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            throw new InvalidOperationException("Not used for SubTypesModifiers");
        }

        public abstract SubTypesValue Modify(Unit other, ModifierType type, ModifierAttributes attr, SubTypesValue val);

        public override object Modify(Unit other, ModifierType type, ModifierAttributes attr, object val)
        {
            return Modify(other, type, attr, (SubTypesValue)val);
        }
    }

    public class SurroundingIncAp : SelfModifier
    {
        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyAp;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            // Counts the creatures on tiles adjacent to the source's tile, on both sides, at every
            // evaluation; two adjacent creatures give +2 AP.
            var n = Tile().Adjacent().UnitFilter().Creatures().Count();
            return val + n;
        }
    }


    /** Targets units that are next to source. */
    public class Adjacent : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return Unit().Tile().IsAdjacentTo(other.Tile());
        }
    }

    /** Target that are alive. */
    public class Alive : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return !other.IsRemoved();
        }
    }

    public class Creature : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return other.Card.IsCreature();
        }
    }

    [RuleName("Dominion")]
    public class DominionTarget : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return Dominion.IsDominion(other);
        }
    }

    /** Targets units that has at least one enchantment. */
    public class Enchanted : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return other.IsEnchanted();
        }
    }

    public class TrueDominion : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return Dominion.IsTrueDominion(other);
        }
    }

    public class Faction : ModifierTarget
    {
        private readonly ResourceType resourceType;

        public Faction(ResourceType resourceType)
        {
            this.resourceType = resourceType;
        }

        public override bool AppliesTo(Unit other)
        {
            return other.Card.Color() == resourceType;
        }
    }

    /** Is true if the Unit has at least one attack rule, eg non-structures opponents. */
    public class HasAttackRule : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return other.HasAttackRule();
        }
    }

    [RuleName("Kind")]
    public class KindTarget : ModifierTarget
    {
        private readonly CardKind kind;

        public KindTarget(CardKind kind)
        {
            this.kind = kind;
        }

        public override bool AppliesTo(Unit other)
        {
            return other.Card.Type.Kind == kind;
        }
    }

    public class MaxCost : ModifierTarget
    {
        private readonly int maxCost;

        public MaxCost(int maxCost)
        {
            this.maxCost = maxCost;
        }

        public override bool AppliesTo(Unit other)
        {
            // An inclusive bound: with maxCost 3, a card whose total cost is 3 matches.
            return other.Card.Cost().Total() <= maxCost;
        }
    }

    /** Includes self. */
    public class Row : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            // Compares only the row index, so the source itself always matches.
            return other.Tile().Position.Row == Unit().Tile().Position.Row;
        }
    }

    public class SameType : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return Unit().Card.IsSameType(other.Card.Type);
        }
    }

    public class Self : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return IsSelf(other);
        }
    }

    public class Side : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return IsFriend(other);
        }
    }

    public class Structure : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return other.Card.IsStructure();
        }
    }

    [RuleName("SubType")]
    public class SubTypeTarget : ModifierTarget
    {
        private readonly SubType subType;

        public SubTypeTarget(SubType subType)
        {
            this.subType = subType;
        }

        public override bool AppliesTo(Unit other)
        {
            return other.IsSubType(subType);
        }
    }

    [RuleName("Tile")]
    public class TileTarget : ModifierTarget
    {
        /// <summary>
        /// Always true, so using it as a target puts no restriction on the units.
        /// </summary>
        public override bool AppliesTo(Unit other)
        {
            return true;
        }
    }

    [RuleName("Unit")]
    public class UnitTarget : ModifierTarget
    {
        public override bool AppliesTo(Unit other)
        {
            return true;
        }
    }


    /** Friends on same row targets. */
    public class FriendlyCreaturesOnSameRow : Identity
    {
        /// <summary>
        /// Matches units on the source's side that are creatures on the source's row, excluding the
        /// source itself.
        /// </summary>
        public FriendlyCreaturesOnSameRow()
            : base(new And(new Side(), new Creature(), new Row(), new Not(new Self())))
        {
        }
    }

    /** Increase AP if not self and also a creature. */
    public class TotemPower : ModifierRule
    {
        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyAp;
        }

        public override bool AppliesTo(Unit p)
        {
            // Gives +1 AP to friendly creatures other than the source.
            return !IsSelf(p) && IsFriend(p) && p.Card.IsCreature();
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            return val + 1;
        }
    }

    public class Untainted : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Unit self = unit;

            // Adds a rule that stops the opponent from selecting the enchanted unit with spells or
            // enchantments. Enchanting produces no immediate effects.
            Add(new NotSelectableByOpponent(
                self, new HashSet<NotSelectable.Type>
				{
					NotSelectable.Type.Spell,
					NotSelectable.Type.Enchantment
				}
			));
            return new List<Effect>();
        }
    }

    public class Varas : IncAp
    {
        public Varas()
            : base(0)
        {
        }

        /// <summary>
        /// Ignores the inherited amount and adds 2 AP for each destroyed idol on both boards: with
        /// 1 and 2 destroyed, the bonus is +6.
        /// </summary>
        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            var destroyedIdols =
                Game.White.Board.CountDestroyedIdols() + Game.Black.Board.CountDestroyedIdols();
            return val + 2 * destroyedIdols;
        }
    }

    public class Vilda : SelfModifier
    {
        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyAp;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            int resultVal = 0;
            // Because this is a self modifier, other is the source itself, so this sums
            // enchantments over its owner's units: counts of 1, 0 and 2 give +3.
            foreach (Unit u in other.Player().Units())
            {
                resultVal += u.CountEnchantments();
            }
            return val + resultVal;
        }
    }

    public class WingsArmorModifier : SelfModifier
    {
        public WingsArmorModifier()
        {
        }

        public WingsArmorModifier(Unit unit)
            : base(unit)
        {
        }

        public override HashSet<ModifierType> Types()
        {
            return ModifierTypes.OnlyDamage;
        }

        public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
        {
            // Damage types that bypass armor skip the reduction; an attr that is not a DamageAttr
            // is still reduced.
            if (attr is DamageAttr && DamageTypes.BypassArmor(((DamageAttr)attr).DamageType))
                return val;

            // Each unit on the tiles behind the source absorbs one point: 4 damage with one unit
            // behind becomes 3, and the result never goes below 0.
            int tilesBehind = Unit().Tile().AllBehind().UnitFilter().Count();
            return Math.Max(0, val - tilesBehind);
        }
    }

    /** Gale makes all other friendlies on the same row untargetable. */
    public class WingsWarder : NotSelectableByOpponent
    {
        public override bool AppliesTo(Unit other)
        {
            Tile mine = Unit().Tile();
            Tile tile = other.Tile();

            // Matches tiles of the same colour and row as the source's tile. The source's own tile
            // is excluded by reference comparison.
            return mine.Color == tile.Color
				&& mine.Position.Row == tile.Position.Row
				&& !Object.ReferenceEquals(mine, tile);
        }
    }
}
