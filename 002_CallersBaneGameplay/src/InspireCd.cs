/*
 * On entering the board, changes the countdown of each adjacent unit that has countdown enabled by
 * amount. A negative amount lowers it, so -1 takes a countdown of 3 to 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Countdown of the adjacent units is modified by the amount.
  /// </summary>
  public class InspireCd : UnitEnterBoardRule
  {
    private readonly int amount;

    public InspireCd(Unit unit, int amount)
    {
      Init(unit);
      this.amount = amount;
    }

    public override bool IsTrigger(SummonUnit e)
    {
      // Skipped if this unit was removed before its summon is processed.
      return base.IsTrigger(e) && !Unit().IsRemoved();
    }

    public override List<Effect> OnEnter()
    {
      var effects = new List<Effect>();
      foreach (var unit in Unit().Tile().Adjacent().FilterUnits())
      {
        // Adjacent units with countdown disabled are left alone.
        if (unit.AcEnabled())
        {
          effects.AddRange(unit.ModifyAc(amount));
        }
      }
      return effects;
    }
  }
}
