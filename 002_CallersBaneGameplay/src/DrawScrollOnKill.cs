using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives player scroll after killing a unit.
  /// </summary>
  public class DrawScrollOnKill : UnitKilledTargetRule
  {
    /// <summary>
    /// Draws one scroll per kill, with no limit on how many times this fires.
    /// </summary>
    protected override List<Effect> Eval(TerminateUnit trigger)
    {
      return Unit().Player().DrawCards(1);
    }
  }
}
