/*
 * Card rules for a lane-based board game: spells, enchantments, event-driven unit rules and
 * placement, each returning the effects it produces to its caller. AttackTargets is the shared hit
 * test that the spell and curse rules here use to decide which units can be hit and which block a
 * row. Some rules change stats directly with ModifyHp or ModifyAp and return an empty list.
 * BlightedGround and CopiesWhenPlayed never trigger on events and act only through their
 * OnEnteredBy and OnPlayed hooks; IncursionPlacement is what calls OnPlayed on the unit it
 * creates.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CallersBane.Gameplay
{
    public class Appurtenance : BeastsHealthEnchantment
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            // The Beast subtype modifier, scoped to this unit alone, is added before base.Enchant
            // runs, and the base enchantment's effects are what get returned.
            Add(new Modifier(new Self().Init(unit), new AddSubType(SubType.Beast)));
            return base.Enchant(unit);
        }
    }

    public static class AttackTargets
    {
        /// <summary>
        /// A null target can never be hit, and a unit that is not underfoot always can. An
        /// underfoot unit can be hit only by a non-ranged attack and only if it is a Wall: an
        /// underfoot Wall returns true for MELEE and false for RANGED.
        /// </summary>
        public static bool CanHit(Unit target, AttackType attackType)
        {
            return (target != null
                    && (!Underfoot.Is(target)
                        || (attackType != AttackType.RANGED
                            && target.IsSubType(SubType.Wall))));
        }

        public static bool BlocksLane(Tile tile, AttackType attackType)
        {
            // An empty tile never blocks. An occupied tile blocks only when its unit passes CanHit
            // for this attack type, so underfoot non-Walls let attacks pass through.
            return tile.IsOccupied && AttackTargets.CanHit(tile.Unit, attackType);
        }

        /// <summary>
        /// Tiles are scanned in the order the row enumerates them, and the first blocking tile
        /// wins. With aliveOnly set, blockers whose unit is destroyed are skipped and the scan goes
        /// on. Returns null when nothing in the row blocks.
        /// </summary>
        public static Tile FirstInLane(TileSet row, AttackType attackType, bool aliveOnly = false)
        {
            foreach (var tile in row)
            {
                if (AttackTargets.BlocksLane(tile, attackType))
                {
                    if (aliveOnly && tile.Unit.IsDestroyed())
                    {
                        continue;
                    }
                    return tile;
                }
            }
            return null;
        }
    }

    public class BlightedGround : EventRule, IUnderfootRule, IAiValuedUnitRule
    {
        /// <summary>
        /// The AI value is -0.25 for each adjacent living unit that is not underfoot, counted at
        /// most twice, so it is never lower than -0.5.
        /// </summary>
        private const double ValuePerUnitNear = 0.25;
        private const int MaxCountedUnits = 2;

        private readonly int curse;

        public BlightedGround(int curse)
        {
            this.curse = curse;
        }

        public override bool IsTrigger(Effect e)
        {
            return false;
        }

        public override List<Effect> Eval(Effect e)
        {
            return new List<Effect>();
        }

        public List<Effect> OnEnteredBy(Unit entering)
        {
            if (entering.IsDestroyed())
            {
                return new List<Effect>();
            }

            // A destroyed unit entering gets no curse. Otherwise it is cursed with this rule's
            // strength, and the card of the unit carrying this rule is passed as the source.
            return EnchantmentRule.BuffUnit(new BlightedGroundCurse(curse), entering, Unit().Card);
        }

        public double AiValue()
        {
            // A removed or destroyed unit scores 0, so the AI gives no penalty for a dead hazard.
            if (Unit().IsRemoved() || Unit().IsDestroyed())
            {
                return 0;
            }

            int count = 0;
            foreach (var tile in Tile().Adjacent().FilterUnits())
            {
                if (!tile.IsDestroyed() && !Underfoot.Is(tile))
                {
                    count++;
                }
            }

            // Example: three qualifying neighbours give Math.Min(3, 2) = 2, so the value is -0.25
            // * 2 = -0.5.
            return -ValuePerUnitNear * Math.Min(count, MaxCountedUnits);
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(curse);
            base.SetDescArgs(descBuilder);
        }
    }

    public class BlightedGroundCurse : Curse, IAiValuedUnitRule
    {
        private const double ValuePerPoint = 0.3;

        private readonly int amount;

        public BlightedGroundCurse(int amount) : base(amount)
        {
            this.amount = amount;
        }

        public double AiValue()
        {
            // The AI value scales with curse strength: an amount of 2 gives -0.6.
            return -ValuePerPoint * amount;
        }
    }

    public class CopiesWhenPlayed : EventRule, IIncursionPlayedRule
    {
        private readonly int copies;

        public CopiesWhenPlayed(int copies)
        {
            this.copies = copies;
        }

        public override bool IsTrigger(Effect e)
        {
            return false;
        }

        public override List<Effect> Eval(Effect e)
        {
            return new List<Effect>();
        }

        public List<Effect> OnPlayed(Player caster)
        {
            var effects = new List<Effect>();
            // Each pass asks CreateToken for one token of this unit's own card type and owner
            // among the adjacent tiles. A copies value of zero or less leaves the list empty.
            for (int i = 0; i < copies; i++)
            {
                effects.AddRange(UnitUtil.CreateToken(Game, Unit().Card.Type, Unit().Card.Owner, Tile().Adjacent(), null));
            }
            return effects;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(copies);
            // The phrase switches between singular and plural: 1 gives "a copy is placed…", and 3
            // gives "3 copies are placed…".
            descBuilder.Set(
                "COPIES",
                copies == 1 ? "a copy is placed on a random adjacent tile" : (copies + " copies are placed on random adjacent tiles"));

            base.SetDescArgs(descBuilder);
        }
    }

    public class CurseFrontUnits : UntargetedSpell
    {
        private readonly int amount;

        public CurseFrontUnits(int amount)
        {
            this.amount = amount;
        }

        protected override List<Effect> Eval()
        {
            var effects = new List<Effect>();

            // Rows 0 to 4 of the opponent's board are each checked. A row with no melee-hittable
            // blocker is skipped, so at most five units are cursed.
            for (int row = 0; row < 5; row++)
            {
                var firstInLane = AttackTargets.FirstInLane(Opponent().Board.TilesForRow(row), AttackType.MELEE);
                if (firstInLane != null)
                {
                    effects.AddRange(EnchantmentRule.BuffUnit(new Curse(amount), firstInLane.Unit, Card()));
                }
            }

            return effects;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class CurseSurroundingAtTurnEnd : TurnEndPhaseRule
    {
        private readonly int amount;

        public CurseSurroundingAtTurnEnd(int amount)
        {
            this.amount = amount;
        }

        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();

            var adjacent = Tile().Adjacent();
            foreach (var unit in adjacent.FilterUnits())
            {
                // Adjacent units are cursed only if they are not destroyed, not underfoot and not
                // flying.
                if (!unit.IsDestroyed()
                    && !Underfoot.Is(unit)
                    && !Underfoot.Flies(unit))
                {
                    effects.AddRange(EnchantmentRule.BuffUnit(new BlightedGroundCurse(amount), unit, Unit().Card));
                }
            }

            return effects;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class EmberVolley : AnyUnitSpell
    {
        private readonly int amount;

        public EmberVolley(int amount)
        {
            this.amount = amount;
        }

        protected override List<Effect> Eval(Tile target)
        {
            var effects = new List<Effect>();

            var unit = target.Unit;
            // Damage is applied before the countdown change so that the IsDestroyed check can skip
            // the +1 countdown for a unit the damage has already destroyed.
            effects.AddRange(unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, amount, Card()));

            if (!unit.IsDestroyed())
            {
                effects.AddRange(unit.ModifyAc(1));
            }

            return effects;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class EnchantedAlliesIncHp : Modifier
    {
        public EnchantedAlliesIncHp()
            : base(new And(new Alive(), new Creature(), new Side(), new Enchanted()),
                new IncHp(1))
        {
        }
    }

    public class GrowHealedAllies : EventRule
    {
        public override bool IsTrigger(Effect e)
        {
            var heal = e as HealUnit;
            // Triggers on a heal of a positive amount onto an occupied tile on the same board as
            // this rule's unit. Zero-amount heals and heals on empty tiles are ignored.
            return (heal != null
                    && heal.Amount > 0
                    && heal.Target.Unit != null
                    && heal.Target.Board == Unit().Tile().Board);
        }

        public sealed override List<Effect> Eval(Effect e)
        {
            var healee = ((HealUnit)e).Target.Unit;
            // The healed unit's +1 AP and +2 HP are applied directly, so Eval returns no effects.
            healee.ModifyAp(1);
            healee.ModifyHp(2);

            return new List<Effect>();
        }
    }

    public class HealCreatures : UntargetedSpell
    {
        private readonly int amount;

        public HealCreatures(int amount)
        {
            this.amount = amount;
        }

        protected override List<Effect> Eval()
        {
            var effects = new List<Effect>();

            var creatures = Player().UnitFilter().Creatures().Units();
            foreach (var unit in creatures)
            {
                // Each of the caster's creatures is healed by the amount with a null source tile,
                // and their heal effects are collected in order.
                effects.AddRange(unit.Heal(null, amount, Card()));
            }

            return effects;
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class IncApOnTotemEnterBoard : EventRule
    {
        private readonly int amount;

        public IncApOnTotemEnterBoard(int amount)
        {
            this.amount = amount;
        }

        public override bool IsTrigger(Effect e)
        {
            var summonUnit = e as SummonUnit;
            // Fires when a Totem is summoned onto a tile on the same board as this unit.
            return summonUnit != null
                    && summonUnit.Unit.IsSubType(SubType.Totem)
                    && summonUnit.Unit.Tile().Board == Unit().Tile().Board;
        }

        public sealed override List<Effect> Eval(Effect e)
        {
            // This unit's own AP increase is applied directly rather than returned as an effect.
            Unit().ModifyAp(amount);
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class IncHpAdjacentOnDeath : UnitDestroyedRule
    {
        private readonly int amount;

        public IncHpAdjacentOnDeath(int amount)
        {
            this.amount = amount;
        }

        protected override List<Effect> Eval(RemoveUnit e)
        {
            // e.Tile is the tile of the removed unit, so its neighbours are found even though the
            // unit is gone. Each surviving adjacent creature gains HP directly.
            var adjacent = e.Tile.Adjacent();
            var creatures = adjacent.UnitFilter().Creatures().Units();
            foreach (var unit in creatures)
            {
                if (!unit.IsDestroyed())
                {
                    unit.ModifyHp(amount);
                }
            }

            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class IncursionPlacement : SelectableTileRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            // Only empty tiles on the opponent's side can be chosen.
            return OpponentEmptySel();
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.TILE;
        }

        protected override List<Effect> Evaluate(DataMap data)
        {
            var targetTile = data.Tile1(Game);
            // A token copy of this card, with the same owner, is created on the chosen tile, and
            // that new unit's rules are then read from targetTile.Unit.
            var effects = Unit.CreateUnit(Game, new TokenCard(Card().Type, Card().Owner), targetTile);

            // rules dealing with incursions being summoned
            foreach (var rule in targetTile.Unit.EventRules().OfType<IIncursionPlayedRule>().ToList())
            {
                // The rules are copied with ToList before iterating, so the loop is not affected
                // if an OnPlayed hook changes the unit's rule collection.
                effects.AddRange(rule.OnPlayed(Player()));
            }

            return effects;
        }
    }

    public class PatientWrath : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile target)
        {
            var effects = new List<Effect>();

            var unit = target.Unit;
            // The temporary attack bonus equals the target's countdown, floored at zero: a
            // countdown of 3 gives +3, and a countdown of -1 gives +0. The caster then draws one
            // card.
            effects.AddRange(EnchantmentRule.BuffUnit(new IncApUntilEndOfTurnEnchantment(Math.Max(0, unit.Ac())), unit, Card()));

            effects.AddRange(Player().DrawCards(1));

            return effects;
        }
    }

    public class PoisoningIllthornSeed : IllthornSeed
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            // The base seed enchantment is applied first, and a poison enchantment is then added
            // on top, with the enchanted unit's own card as the source.
            var effects = base.Enchant(unit);
            effects.AddRange(EnchantmentRule.BuffUnit(new PoisonEnchantment(), unit, unit.Card));
            return effects;
        }
    }
}
