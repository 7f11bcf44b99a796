/*
 * Rules that react when a unit is summoned onto the board. The base class filters offered effects
 * down to SummonUnit and narrows them further through an overridable IsTrigger(SummonUnit); Eval
 * casts the trigger and hands it to OnEnter. UnitEnterBoardRule fires only for its own unit and
 * drops the argument. AllyEnterBoardRule fires for other units whose player is the same object as
 * its own unit's player.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Reacts to a unit being summoned onto the board.
    /// </summary>
    public abstract class AnyUnitEnterBoardRule : EventRule
    {
        protected AnyUnitEnterBoardRule()
        {
        }

        protected AnyUnitEnterBoardRule(Unit unit) : base(unit)
        {
        }

        public override bool IsTrigger(Effect e)
        {
            SummonUnit summonUnit = e as SummonUnit;
            // Eval's cast relies on this check passing first; any other effect type would throw
            // InvalidCastException there.
            return summonUnit != null && IsTrigger(summonUnit);
        }

        public virtual bool IsTrigger(SummonUnit e)
        {
            return true;
        }

        public sealed override List<Effect> Eval(Effect trigger)
        {
            return OnEnter((SummonUnit)trigger);
        }

        public abstract List<Effect> OnEnter(SummonUnit e);
    }

    /// <summary>
    /// Reacts to this rule's own unit entering the board.
    /// </summary>
    public abstract class UnitEnterBoardRule : AnyUnitEnterBoardRule
    {
        protected UnitEnterBoardRule()
        {
        }

        protected UnitEnterBoardRule(Unit unit) : base(unit)
        {
        }

        public override bool IsTrigger(SummonUnit e)
        {
            // Compares by reference, so another summoned unit of the same card does not fire this
            // rule.
            return ReferenceEquals(e.Unit, Unit());
        }

        public sealed override List<Effect> OnEnter(SummonUnit e)
        {
            return OnEnter();
        }

        public abstract List<Effect> OnEnter();
    }

    /// <summary>
    /// Reacts to another unit of the same player entering the board.
    /// </summary>
    public abstract class AllyEnterBoardRule : AnyUnitEnterBoardRule
    {
        protected AllyEnterBoardRule()
        {
        }

        protected AllyEnterBoardRule(Unit unit) : base(unit)
        {
        }

        public override bool IsTrigger(SummonUnit e)
        {
            // Both checks call Unit(), so this rule needs a unit from Init; a player-owned rule
            // with no unit would throw here.
            return !ReferenceEquals(e.Unit, Unit()) && ReferenceEquals(e.Unit.Player(), Unit().Player());
        }
    }
}
