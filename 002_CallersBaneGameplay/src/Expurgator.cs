/*
 * On entering the board, strips enchantments directly from every unit on this unit's row and
 * returns no effects for it.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class Expurgator : UnitEnterBoardRule
  {
    public override List<Effect> OnEnter()
    {
      foreach (Unit unit in Game.UnitFilter().OnRow(Unit().Tile().Position.Row))
      {
        unit.RemoveEnchantments();
      }

      return new List<Effect>();
    }
  }
}
