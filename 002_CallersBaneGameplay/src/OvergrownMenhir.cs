/*
 * Whenever a creature is summoned onto a tile adjacent to this one, lowers that creature's
 * countdown by 1, so 3 becomes 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Diminishes the countdown of adjacent creatures by 1
  /// </summary>
  public class OvergrownMenhir : EventRule
  {
    public override bool IsTrigger(Effect e)
    {
      if (!(e is SummonUnit))
      {
        return false;
      }
      // The type test above guarantees this cast succeeds. Eval casts the same trigger again.
      SummonUnit summon = ((SummonUnit)e);
      return summon.Unit.Card.IsCreature() &&
        Tile().IsAdjacentTo(
          summon.Unit.Tile()
        );
    }

    public sealed override List<Effect> Eval(Effect trigger)
    {
      return ((SummonUnit)trigger).Unit.ModifyAc(-1);
    }
  }
}
