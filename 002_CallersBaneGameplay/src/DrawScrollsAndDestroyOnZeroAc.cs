/*
 * When the countdown fires, the owner draws 3 cards and then this unit is killed, with the draw
 * effects placed first in the list.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class DrawScrollsAndDestroyOnZeroAc : UnitCountedDownRule
  {
    public sealed override List<Effect> Eval(Effect trigger)
    {
      var draw = Unit().Player().DrawCards(3);
      draw.AddRange(Unit().Kill(Unit().Card));
      return draw;
    }
  }
}
