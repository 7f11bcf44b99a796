/*
 * Small phase rules that, when their phase runs, apply damage, healing, death, or Ap or Ac changes
 * to the unit they were created for. Each returns the effects produced by the unit call. Alongside
 * them are a few persistent card rules that register event or phase rules into their container
 * when evaluated. GloomstoneTreaty hands its own removal rule to its event rule, which reads that
 * rule's rounds left and lowers its Ac each time it fires.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// In the post-attack phase, deals fixed damage of the given type to its own unit, with
    /// AttackType.UNDEFINED and the given card credited as source.
    /// </summary>
    public class DamageAfterAttack : PostAttackPhaseRule
    {
        internal DamageType damageType;
        internal int strength;
        internal Card card;

        public DamageAfterAttack(Unit unit, DamageType damageType, int strength, Card card) : base(unit)
        {
            this.damageType = damageType;
            this.strength = strength;
            this.card = card;
        }

        public override List<Effect> Eval()
        {
            return Unit().Damage(AttackType.UNDEFINED, damageType, strength, card);
        }
    }

    public class DamageAtTurnBegin : TurnBeginPhaseRule
    {
        /// <summary>
        /// Holds the current turn if the rule was created during MAIN_BEGIN, and -1 otherwise.
        /// IsActive compares Game.Turn against it.
        /// </summary>
        private readonly int skipTurn;
        private readonly DamageType damageType;
        private readonly int strength;
        private readonly Card card;

        public DamageAtTurnBegin(Unit unit, DamageType damageType, int strength, Card card) : base(unit)
        {
            this.damageType = damageType;
            this.strength = strength;
            this.card = card;

            // This reads Game inside the constructor body, so Game has to be available by the time
            // the base(unit) call returns.
            skipTurn = Game.CurrentPhase == Phase.MAIN_BEGIN ? Game.Turn : -1;
        }

        public override bool IsActive()
        {
            // Example: created during MAIN_BEGIN of turn 4, skipTurn is 4. The rule then stays
            // inactive while Game.Turn is 4 and can fire on later turns when the base check
            // passes.
            return base.IsActive() && !(Game.Turn == skipTurn);
        }

        public override List<Effect> Eval()
        {
            return Unit().Damage(AttackType.UNDEFINED, damageType, strength, card);
        }
    }

    /// <summary>
    /// Deals the same fixed damage as DamageAfterAttack, but in the turn-end phase and with no
    /// skipped turn.
    /// </summary>
    public class DamageAtTurnEnd : TurnEndPhaseRule
    {
        internal DamageType damageType;
        internal int strength;
        internal Card card;

        public DamageAtTurnEnd(Unit unit, DamageType damageType, int strength, Card card) : base(unit)
        {
            this.damageType = damageType;
            this.strength = strength;
            this.card = card;
        }

        public override List<Effect> Eval()
        {
            return Unit().Damage(AttackType.UNDEFINED, damageType, strength, card);
        }
    }

    public class HealAtTurnBegin : TurnBeginPhaseRule
    {
        internal int strength;
        private readonly Card sourceCard;

        public HealAtTurnBegin(Unit unit, int strength, Card sourceCard) : base(unit)
        {
            this.strength = strength;
            this.sourceCard = sourceCard;
        }

        public override List<Effect> Eval()
        {
            // Heals its unit by strength at turn begin. It passes null where HealSelf passes
            // Tile().
            return Unit().Heal(null, strength, sourceCard);
        }
    }

    /// <summary>
    /// An attack-phase rule that kills its own unit, credited to the unit's own card.
    /// </summary>
    public class DieAfterAttack : AttackPhaseRule
    {
        public DieAfterAttack()
        {
        }

        public DieAfterAttack(Unit unit) : base(unit)
        {
        }

        public override bool IsActive()
        {
            // Stays active only while the unit still has an attack rule.
            return base.IsActive() && Unit().HasAttackRule();
        }

        public override List<Effect> Eval()
        {
            return Unit().Kill(Unit().Card);
        }
    }

    /// <summary>
    /// The sealed overrides make every subclass a placeholder: IsActive is always false, the phase
    /// is fixed at MAIN_BEGIN, and Eval returns null rather than an empty list.
    /// </summary>
    public abstract class DummyPhaseRule : PhaseRule
    {
        public sealed override bool IsActive()
        {
            return false;
        }

        public sealed override List<Effect> Eval()
        {
            return null;
        }

        public sealed override Phase GetPhase()
        {
            return Phase.MAIN_BEGIN;
        }
    }

    public class GloomstoneTreaty : PersistentRule
    {
        public GloomstoneTreaty(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            // Passes this rule's own removal rule so the event rule can read the rounds left and
            // act on it.
            ruleContainer.Add(new GloomStoneEventRule(Player(), GetRemovalRule()));
            return new List<Effect>();
        }

        private class GloomStoneEventRule : AnyUnitDestroyedRule
        {
            private readonly Player player;
            private readonly RemoveAfterRounds removeRule;

            public GloomStoneEventRule(Player player, RemoveAfterRounds removeRule)
            {
                this.player = player;
                this.removeRule = removeRule;
            }

            public override bool IsTrigger(RemoveUnit e)
            {
                if (base.IsTrigger(e))
                {
                    // Fires only while rounds remain, the tile is now empty, and the destroyed
                    // unit is one of the owner's creatures whose color is not DECAY. It must also
                    // be destroyed while the owner is not the active player.
                    return removeRule.GetRoundsLeft() > 0 && e.Tile.IsEmpty && e.Unit.Card.IsCreature() &&
                           e.Unit.Player() == player && player.Game.ActivePlayer != player &&
                           e.Unit.Card.Type.Color() != ResourceType.DECAY;
                }

                return false;
            }

            protected override List<Effect> Eval(RemoveUnit e)
            {
                // Lowers the removal rule's Ac by 1, then creates a Revenant token for the owner's
                // profile on the freed tile.
                removeRule.ModifyAc(-1);
                return UnitUtil.CreateToken(player.Game, player.Game.Cards.ByName("Revenant"), player.ProfileId, e.Tile, null);
            }
        }
    }

    public class HealByBeasts : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new HealByBeastsRule(unit));
            return new List<Effect>();
        }

        private class HealByBeastsRule : TurnBeginPhaseRule
        {
            public HealByBeastsRule(Unit unit)
            {
                // There is no base(unit) constructor here; Init binds the rule to the enchanted
                // unit instead.
                Init(unit);
            }

            public override List<Effect> Eval()
            {
                // Counts the Beast units from Player().UnitFilter(). For example, 3 Beasts heal
                // this unit by 3, and with no Beasts it heals nothing.
                var count = Player().UnitFilter().SubType(SubType.Beast).Count();
                if (count > 0)
                {
                    return Unit().Heal(Tile(), count, Unit().Card);
                }

                return new List<Effect>();
            }
        }
    }

    public class HealSelf : TurnBeginPhaseRule
    {
        public override List<Effect> Eval()
        {
            return Unit().Heal(Tile(), 1, Unit().Card);
        }
    }

    public class HealSurrounding : TurnBeginPhaseRule
    {
        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();
            // Heals each unit on an adjacent tile by 1, crediting this unit's tile and card.
            foreach (var unit in Tile().Adjacent().FilterUnits())
            {
                effects.AddRange(unit.Heal(Tile(), 1, Unit().Card));
            }

            return effects;
        }
    }

    public class IncAp1PostAttack : PostAttackPhaseRule
    {
        public override List<Effect> Eval()
        {
            // Ap is changed directly and not reported as an effect, so the returned list is empty.
            Unit().ModifyAp(1);
            return new List<Effect>();
        }
    }

    public class MasterArcheologist : TurnBeginPhaseRule
    {
        public override List<Effect> Eval()
        {
            // Draws one card at turn begin only when Dominion.IsDominion holds for this unit;
            // otherwise it returns no effects.
            if (!Dominion.IsDominion(Unit()))
            {
                return new List<Effect>();
            }

            return Player().DrawCards(1);
        }
    }

    public class ModifyAcAtTurnBegin : TurnBeginPhaseRule
    {
        private readonly int diff;

        public ModifyAcAtTurnBegin(Unit unit, int acDiff) : base(unit)
        {
            diff = acDiff;
        }

        public override List<Effect> Eval()
        {
            // diff is signed. For example, -1 lowers Ac by one at every turn begin this rule runs.
            return Unit().ModifyAc(diff);
        }
    }

    public class ModifyOpposingRowAcAtTurnEnd : TurnEndPhaseRule
    {
        private readonly int diff;

        public ModifyOpposingRowAcAtTurnEnd(Unit unit, int acDiff) : base(unit)
        {
            diff = acDiff;
        }

        public override List<Effect> Eval()
        {
            var effects = new List<Effect>();
            foreach (var tile in Opponent().Board.TilesForRow(Tile()))
            {
                // Skips empty tiles and destroyed units, so only live units on the opponent's
                // tiles for this unit's row are changed.
                if (tile.IsOccupied && !tile.Unit.IsDestroyed())
                {
                    effects.AddRange(tile.Unit.ModifyAc(diff));
                }
            }

            return effects;
        }
    }

    public class ZeroAcAtTurnBegin : TurnBeginPhaseRule
    {
        public ZeroAcAtTurnBegin(Unit unit) : base(unit)
        {
        }

        public override List<Effect> Eval()
        {
            // Sets Ac to 0 outright instead of adjusting it.
            return Unit().SetAc(0);
        }
    }
}
