/*
 * Attack-phase rules: forward lane attacks, area and random-target siege attacks, and per-turn
 * actions such as summoning, healing and self-damage. AttackForward finds the first blocking unit
 * in the source's row on the opponent's board and otherwise hits that row's idol. Its hooks
 * AttackPower, ReduceAttackPower and CapEffectAmount let AttackForwardContinuous spend its power
 * across repeated Eval calls until IsEvalDone. AttackForwardSelector picks an inner AttackForward
 * in PreEval and routes every hook to it through the internal Call* wrappers.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public class AttackCatapult : AttackRule, IDistanceAttackRule
    {
        public override TargetArea GetTargetArea()
        {
            return TargetArea.RADIUS_4;
        }

        public sealed override List<Effect> Eval()
        {
            var effects = new List<Effect>();
            var source = Tile();
            // The SiegeAttackTiles effect for the whole area comes first, then one damage batch
            // for each hittable unit, each dealt with this unit's full AP.
            var targets = AreaUtil.Radius4AttackFrom(source, Opponent().Board);

            effects.Add(new SiegeAttackTiles(source, targets));
            foreach (var t in targets)
            {
                if (AttackTargets.CanHit(t.Unit, AttackType.BALLISTIC))
                {
                    effects.AddRange(t.Unit.Damage(Unit(), AttackType.BALLISTIC, DamageType.COMBAT, Unit().Ap(), Card()));
                }
            }

            // The subclass hook runs after all the damage, and its effects are appended last;
            // AttackGooCatapult uses it to raise countdowns.
            effects.AddRange(Eval(targets));

            return effects;
        }

        protected virtual List<Effect> Eval(TileSet targets)
        {
            return new List<Effect>();
        }
    }

    public class AttackCatapultOrIdol : AttackRule, IDistanceAttackRule
    {
        public override TargetArea GetTargetArea()
        {
            return TargetArea.RADIUS_4;
        }

        public sealed override List<Effect> Eval()
        {
            var effects = new List<Effect>();
            var source = Tile();
            var targets = AreaUtil.Radius4AttackFrom(source, Opponent().Board);

            // An area attack happens only if at least one unit in the radius can be hit by a
            // ballistic attack. Otherwise all the power goes to the idol of the source's row.
            if (targets.FilterUnits().Exists((u) => AttackTargets.CanHit(u, AttackType.BALLISTIC)))
            {
                effects.Add(new SiegeAttackTiles(source, targets));
                foreach (var t in targets)
                {
                    if (AttackTargets.CanHit(t.Unit, AttackType.BALLISTIC))
                    {
                        effects.AddRange(t.Unit.Damage(Unit(), AttackType.BALLISTIC, DamageType.COMBAT, Unit().Ap(), Card()));
                    }
                }
            }
            else
            {
                Idol idol = TargetIdol(source);
                effects.Add(new UnitAttackIdol(source, idol));
                effects.AddRange(idol.Damage(source, AttackType.BALLISTIC, DamageType.COMBAT, Unit().Ap(), Card()));
            }

            return effects;
        }

        private Idol TargetIdol(Tile src)
        {
            // Idols are indexed by row, so the source tile's row picks the idol in the same lane.
            return Opponent().Board.Idols[src.Position.Row];
        }
    }

    public class AttackForward : AttackRule
    {
        public override TargetArea GetTargetArea()
        {
            return TargetArea.FORWARD;
        }

        public override List<Effect> Eval()
        {
            return AttackNext(AttackType.MELEE, DamageType.COMBAT);
        }

        protected virtual List<Effect> AttackNext(AttackType attackType, DamageType damageType)
        {
            var effects = new List<Effect>();
            var sourceTile = Tile();
            // A null result means nothing blocks the lane, and the idol of that row is attacked
            // instead.
            var targetTile = NextTarget(sourceTile, attackType);
            if (targetTile != null)
            {
                var target = targetTile.Unit;

                effects.Add(new UnitAttackTile(sourceTile, targetTile));
                var attackEffects = target.Damage(Unit(), attackType, damageType, AttackPower(), Card());

                // reduce ap by capped amount
                effects.AddRange(attackEffects);
                // The first effect from Damage is taken to be the DamageUnit, and that cast is
                // what the power bookkeeping below relies on.
                var damageEffect = (DamageUnit)attackEffects[0];
                // Power drops by the damage actually dealt minus ApMod, never below zero: a
                // CappedDamage of 3 with an ApMod of 1 reduces it by 2. The base class ignores the
                // reduction.
                ReduceAttackPower(System.Math.Max(0, damageEffect.CappedDamage - damageEffect.ApMod));

                // some rules may want to changed amount to remaining ap
                if (CapEffectAmount())
                {
                    damageEffect.CapAmount();
                }
            }
            else
            {
                // attack idol
                var idol = TargetIdol(sourceTile);
                var power = AttackPower();

                effects.Add(new UnitAttackIdol(sourceTile, idol));
                effects.AddRange(idol.Damage(sourceTile, attackType, damageType, power, Card()));

                // Hitting the idol spends the whole power, so a continuous attack ends after an
                // idol hit.
                ReduceAttackPower(power);
            }

            return effects;
        }

        protected virtual Tile NextTarget(Tile srcTile, AttackType attackType)
        {
            foreach (var tile in Opponent().Board.TilesForRow(srcTile))
            {
                if (AttackTargets.BlocksLane(tile, attackType))
                {
                    // Structures are passed over when this unit has BypassStructures, and the scan
                    // goes on to units further along the row.
                    if (tile.Unit.Card.IsStructure() && Unit().HasGameRule(typeof(BypassStructures)))
                    {
                        continue;
                    }
                    return tile;
                }
            }
            return null;
        }

        protected virtual int AttackPower()
        {
            return Unit().Ap();
        }

        protected virtual void ReduceAttackPower(int amount)
        {
        }

        protected virtual bool CapEffectAmount()
        {
            return false;
        }

        private Idol TargetIdol(Tile src)
        {
            return Opponent().Board.Idols[src.Position.Row];
        }

        //
        // methods for delegation of methods with protected access
        //

        internal List<Effect> CallAttackNext(AttackType attackType, DamageType damageType)
        {
            // These internal wrappers let AttackForwardSelector call the protected hooks of a
            // separate AttackForward instance it delegates to.
            return AttackNext(attackType, damageType);
        }

        internal int CallAttackPower()
        {
            return AttackPower();
        }

        internal void CallReduceAttackPower(int amount)
        {
            ReduceAttackPower(amount);
        }

        internal bool CallCapEffectAmount()
        {
            return CapEffectAmount();
        }
    }

    public class AttackForwardRanged : AttackForward, IDistanceAttackRule
    {
        public override List<Effect> Eval()
        {
            return AttackNext(AttackType.RANGED, DamageType.COMBAT);
        }
    }

    public class AttackForwardContinuous : AttackForward
    {
        /// <summary>
        /// Remaining attack power, set from AP in PreEval and reduced after each hit. Example: with
        /// 5 AP, a hit whose CappedDamage is 3 and ApMod is 0 leaves 2, the next Eval attacks the
        /// next blocker with 2, and at 0 or below IsEvalDone stops the loop.
        /// </summary>
        protected int power;

        public override void PreEval()
        {
            power = Unit().Ap();
        }

        public override bool IsEvalDone()
        {
            return power <= 0;
        }

        protected override int AttackPower()
        {
            return power;
        }

        protected override void ReduceAttackPower(int amount)
        {
            power -= amount;
        }

        protected override bool CapEffectAmount()
        {
            return true;
        }

        public override bool CanOverride(AttackPhaseRule attackRule)
        {
            System.Type type = attackRule.GetType();
            // Can replace a rule that is exactly AttackForward (not its subclasses), any subclass
            // of AttackForwardContinuousSelector, or a rule whose RuleFactory.JavaName is
            // HasApAttackForward.
            return (type == typeof(AttackForward)
                    || RuleFactory.IsSubclassOrSame(type, "AttackForwardContinuousSelector")
                    || RuleFactory.JavaName(type) == "HasApAttackForward");
        }
    }

    public class AttackForwardContinuousDominion : AttackForwardContinuousSelector
    {
        protected override bool IsRelentless()
        {
            return Dominion.IsDominion(Unit());
        }
    }

    public class AttackForwardContinuousRighteousPartisan : AttackForwardContinuousSelector
    {
        protected override bool IsRelentless()
        {
            return RighteousPartisan.IsEnabled(Unit());
        }
    }

    public abstract class AttackForwardContinuousSelector : AttackForwardSelector
    {
        /// <summary>
        /// Both strategies are built up front and bound to this unit in Init, and GetAttackRule
        /// picks one of them for each attack through IsRelentless.
        /// </summary>
        private readonly AttackForward forward = new AttackForward();
        private readonly AttackForwardContinuous forwardContinuous = new AttackForwardContinuous();

        protected abstract bool IsRelentless();

        protected override void Init()
        {
            forward.Init(Unit());
            forwardContinuous.Init(Unit());
        }

        protected override AttackForward GetAttackRule()
        {
            return IsRelentless() ? forwardContinuous : forward;
        }
    }

    public class AttackForwardContinuousStripedFangbear : AttackForwardContinuousSelector
    {
        protected override bool IsRelentless()
        {
            return StripedFangbear.IsEnabled(Unit());
        }
    }

    public class AttackForwardRangedDummy : Rule
    {
    }

    public class AttackForwardRangedPiercing : AttackRule, IDistanceAttackRule
    {
        public override bool CanOverride(AttackPhaseRule attackRule)
        {
            return (attackRule.GetType() == typeof(AttackForwardRanged));
        }

        public override List<Effect> Eval()
        {
            Tile src = Tile();
            int power = Unit().Ap();
            // Every unit in the source's row that blocks a ranged attack is collected in row
            // order, not only the first one.
            List<Unit> targets = Opponent().Board.TilesForRow(src)
                .FilterUnits()
                .FindAll((u) => AttackTargets.BlocksLane(u.Tile(), AttackType.RANGED));

            var effects = new List<Effect>();
            Effect unit_attack_tile = null;
            foreach (var target in targets)
            {
                unit_attack_tile = new UnitAttackTile(src, target.Tile());

                effects.AddRange(target.Damage(Unit(), AttackType.RANGED, DamageType.COMBAT, power, Unit().Card));
                // Power is halved with integer division after each hit, and the loop stops once it
                // reaches 0: 5 goes to 2, then 1, then 0.
                if ((power = power / 2) <= 0)
                {
                    break;
                }
            }

            // The idol is hit when power is left after every target, or when the row had no
            // targets. Example: 4 AP with one target deals 4 to it and 2 to the idol.
            if (power > 0 || targets.Count == 0)
            {
                Idol idol = Opponent().Board.Idols[Tile().Position.Row];
                unit_attack_tile = new UnitAttackIdol(src, idol);
                effects.AddRange(idol.Damage(Tile(), AttackType.RANGED, DamageType.COMBAT, power, Unit().Card));
            }

            // Only the last attack effect assigned, the idol attack if one happened, is placed at
            // the front of the list. Whenever the list is reached it is non-null, because an empty
            // target list always leads to the idol branch.
            effects.Insert(0, unit_attack_tile);

            return effects;
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.FORWARD;
        }
    }

    public abstract class AttackForwardSelector : AttackForward
    {
        private AttackForward strategy;

        protected override abstract void Init();
        protected abstract AttackForward GetAttackRule();

        public override void PreEval()
        {
            // The strategy is chosen here, so PreEval must run before Eval, IsEvalDone or
            // CanOverride; until then strategy is null.
            strategy = GetAttackRule();
            strategy.PreEval();
        }

        public override List<Effect> Eval()
        {
            return strategy.Eval();
        }

        protected override List<Effect> AttackNext(AttackType attackType, DamageType damageType)
        {
            return strategy.CallAttackNext(attackType, damageType);
        }

        public override bool IsEvalDone()
        {
            return strategy.IsEvalDone();
        }

        protected override int AttackPower()
        {
            return strategy.CallAttackPower();
        }

        protected override void ReduceAttackPower(int amount)
        {
            strategy.CallReduceAttackPower(amount);
        }

        protected override bool CapEffectAmount()
        {
            return strategy.CallCapEffectAmount();
        }

        public override bool CanOverride(AttackPhaseRule attackRule)
        {
            return strategy.CanOverride(attackRule);
        }
    }

    public class AttackGooCatapult : AttackCatapult, IDistanceAttackRule
    {
        protected override List<Effect> Eval(TileSet targets)
        {
            var effects = new List<Effect>();
            foreach (Tile tile in targets)
            {
                if (AttackTargets.CanHit(tile.Unit, AttackType.BALLISTIC))
                {
                    // After the base catapult damage, each ballistic-hittable unit in the area
                    // gains 2 countdown.
                    effects.AddRange(tile.Unit.ModifyAc(2));
                }
            }

            return effects;
        }
    }

    public class AttackGooCatapultDummy : Rule
    {
    }

    public class AttackHellspitter : AttackRule, IDistanceAttackRule
    {
        public override TargetArea GetTargetArea()
        {
            return TargetArea.UNDEFINED;
        }

        public override List<Effect> Eval()
        {
            var sourceTile = Tile();
            // Any tile of the opponent's board may be picked, empty or not. The attack effect is
            // always added, but damage is dealt only if the tile's unit can be hit.
            var targetTile = Opponent().Board.Tiles().Choice();

            var effects = new List<Effect>();

            effects.Add(new UnitAttackTile(sourceTile, targetTile));

            if (AttackTargets.CanHit(targetTile.Unit, AttackType.BALLISTIC))
            {
                effects.AddRange(targetTile.Unit.Damage(Unit(), AttackType.BALLISTIC, DamageType.COMBAT, Unit().Ap(), Card()));
            }

            return effects;
        }
    }

    public class AttackMoveRandomly : AttackPhaseRule
    {
        public AttackMoveRandomly()
        {
        }

        public AttackMoveRandomly(Unit unit)
            : base(unit)
        {
        }

        public override bool IsActive()
        {
            return base.IsActive() && Unit().HasMoveAbility();
        }

        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();

            // Enterable adjacent tiles are filtered using whether this unit is itself underfoot.
            // When none qualify Choice yields null, and the unit stays where it is.
            Tile moveTile = Underfoot.Enterable(Tile().Adjacent(), Underfoot.Is(Unit())).Choice();
            if (moveTile != null)
            {
                effects.AddRange(Tile().MoveUnitOnto(moveTile));
            }

            return effects;
        }
    }

    public class AttackSummonGunAutomaton : AttackPhaseRule
    {
        public override List<Effect> Eval()
        {
            // A Gun Automaton token is created from the card looked up by name, owned by this
            // unit's owner, among the adjacent tiles.
            return UnitUtil.CreateToken(Game,
                Game.Cards.ByName("Gun Automaton"),
                Unit().Card.Owner,
                Unit().Tile().Adjacent(),
                null);
        }
    }

    public class AttackSummonScoutAutomaton : AttackPhaseRule
    {
        public override List<Effect> Eval()
        {
            // The same as above, but with the Scout Automaton card.
            return UnitUtil.CreateToken(Game,
                Game.Cards.ByName("Scout Automaton"),
                Unit().Card.Owner,
                Unit().Tile().Adjacent(),
                null);
        }
    }

    public class ChargeCoilAttack : AttackRule
    {
        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();

            effects.Add(UnitPlayAnimation.Action(Tile()));
            // One random occupied opponent tile takes 1 damage. With no opponent units only the
            // animation is produced.
            Tile target = Opponent().Occupied().Choice();
            if (target != null)
            {
                effects.AddRange(target.Unit.Damage(Unit(), AttackType.UNDEFINED, DamageType.COMBAT, 1, Card()));
            }

            return effects;
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.UNDEFINED;
        }
    }

    public class DamageOneBeforeAttack : PreAttackPhaseRule
    {
        public override bool IsActive()
        {
            // Deals 1 poison damage to itself, and only while the unit has an attack rule.
            return base.IsActive() && Unit().HasAttackRule();
        }     

        public override List<Effect> Eval()
        {
            return Unit().Damage(AttackType.UNDEFINED, DamageType.POISON, 1, Unit().Card);
        }
    }

    public class DyrrianHeal : AttackPhaseRule
    {
        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();

            effects.Add(UnitPlayAnimation.Action(Tile()));
            // Each of the player's structures is healed by 1, with this tile as the heal source.
            foreach (Unit structure in Player().UnitFilter().Structures())
            {
                effects.AddRange(structure.Heal(Tile(), 1, Card()));
            }

            return effects;
        }
    }

    public class EagerScryer : TurnEndPhaseRule
    {
        public override bool IsActive()
        {
            // Draws one card at each turn end while the countdown is above 1.
            return Unit().Ac() > 1;
        }

        public override List<Effect> Eval()
        {
            return Player().DrawCards(1);
        }
    }

    public class EtherAttack : AttackRule
    {
        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();
            effects.Add(UnitPlayAnimation.Action(Tile()));
            // Every opponent unit takes 1 damage, with no lane or CanHit check.
            foreach (Unit unit in Opponent().Units())
            {
                effects.AddRange(unit.Damage(Unit(), AttackType.UNDEFINED, DamageType.COMBAT, 1, Card()));
            }

            return effects;
        }

        public override TargetArea GetTargetArea()
        {
            return TargetArea.TILE;
        }
    }

    public class HasApAttackForward : AttackForward
    {
        public override bool IsActive()
        {
            // Adds an AP above zero to the base activity test, so a unit with 0 AP does not make a
            // forward attack.
            return base.IsActive() && Unit().Ap() > 0;
        }
    }

    public class SummonCopyAttack : AttackPhaseRule
    {
        public override bool IsActive()
        {
            // Active when the unit should attack but has 0 AP, without consulting base.IsActive.
            // It then creates a token copy of its own card on an adjacent tile.
            return Unit().ShouldAttack() && Unit().Ap() == 0;
        }
        
        public override List<Effect> Eval()
        {
            return UnitUtil.CreateToken(Game, Unit().Card.Type, Unit().Card.Owner, Unit().Tile().Adjacent(), null);
        }
    }
}
