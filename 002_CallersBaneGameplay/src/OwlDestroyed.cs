/*
 * When this unit is destroyed, each of the owner's Sister of the Owl units gains 1 HP directly and
 * no effects are returned.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class OwlDestroyed : UnitDestroyedRule
  {
    protected override List<Effect> Eval(RemoveUnit trigger)
    {
      foreach (var u in Unit().Player().UnitFilter().CardType(Game.Cards.ByName("Sister of the Owl")))
      {
        u.ModifyHp(1);
      }
      return new List<Effect>();
    }
  }
}
