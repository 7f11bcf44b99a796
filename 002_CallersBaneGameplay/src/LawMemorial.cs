using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Law Memorial rule.
  /// This gives 1 ORDER.
  /// When this reaches 0 AC, this dies.
  /// </summary>
  public class LawMemorial : UnitCountedDownRule
  {
    public sealed override List<Effect> Eval(Effect trigger)
    {
      // The Order gain is applied before the unit is killed.
      Unit().Player().Output.Inc(ResourceType.ORDER, 1);
      return Unit().Kill(Unit().Card);
    }
  }
}
