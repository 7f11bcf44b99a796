/*
 * Heals this unit by 2 whenever it moves. The rule can only be applied to units that have a move
 * ability.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Restore 2 HP when this moves.
  /// </summary>
  public class IncHpOnMove : EventRule
  {
    public IncHpOnMove(Unit unit) : base(unit)
    {
    }

    public override bool IsTrigger(Effect e)
    {
      // The type test runs first, so the MoveUnit overload and the cast in Eval only ever see move
      // events.
      return e is MoveUnit && IsTrigger((MoveUnit)e);
    }

    public bool IsTrigger(MoveUnit e)
    {
      return e.Unit.Card.IsCreature() &&
        e.Unit.Equals(Unit());
    }

    public override bool CanApplyTo(Unit unit)
    {
      return unit.HasMoveAbility();
    }

    public override List<Effect> Eval(Effect trigger)
    {
      var unit = ((MoveUnit)trigger).Unit;
      // Heal is given a null tile rather than this unit's tile.
      return unit.Heal(null, 2, unit.Card);
    }
  }
}
