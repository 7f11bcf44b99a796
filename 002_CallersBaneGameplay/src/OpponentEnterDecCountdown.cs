using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Decrement AC when the opponent summons a creature.
  /// </summary>
  public class OpponentEnterDecCountdown : OpponentEnterBoardRule
  {
    public override bool IsTrigger(SummonUnit trigger)
    {
      // Only creatures summoned by the opponent trigger this.
      return base.IsTrigger(trigger) && trigger.Unit.Card.IsCreature();
    }

    public override List<Effect> OnEnter(SummonUnit e)
    {
      // Reduces this unit's own countdown by 1.
      return Unit().ModifyAc(-1);
    }
  }
}
