/*
 * On entering the board, calls ReplenishDummy.Replenish with this card and its owner, and returns
 * no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class NoaidiResources : UnitEnterBoardRule
  {
    public override List<Effect> OnEnter()
    {
      ReplenishDummy.Replenish(Unit().Card, Unit().Player());
      return new List<Effect>();
    }
  }
}
