using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Kills units on the same row when it dies.
  /// </summary>
  public class KillRowUnitsOnDeath : UnitTerminatedInCombatRule
  {
    protected override List<Effect> Eval(TerminateUnit trigger)
    {
      var effects = new List<Effect>();
      // Kills units in this row on both sides of the board, this unit included.
      foreach (Unit unit in Game.BothRows(Tile().Position.Row).UnitFilter())
      {
        // The kill is credited to this unit itself rather than its card.
        effects.AddRange(unit.Kill(Unit()));
      }
      return effects;
    }
  }
}
