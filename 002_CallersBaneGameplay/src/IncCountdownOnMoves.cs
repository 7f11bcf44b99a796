using System.Collections.Generic;

namespace CallersBane.Gameplay
{

  /// <summary>
  /// Increase countdown on units when they move.
  /// </summary>
  public class IncCountdownOnMoves : AnyUnitMovedRule
  {
    protected override List<Effect> Eval(MoveUnit trigger)
    {
      // Raises the mover's countdown by 1.
      return trigger.Unit.ModifyAc(1);
    }

    public override bool IsTrigger(MoveUnit e)
    {
      // Only creatures are affected.
      return base.IsTrigger(e) && e.Unit.Card.IsCreature();
    }
  }
}
