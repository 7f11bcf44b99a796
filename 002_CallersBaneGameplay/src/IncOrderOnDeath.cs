using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Increase order output when this dies.
  /// </summary>
  public class IncOrderOnDeath : UnitDestroyedRule
  {
    protected override List<Effect> Eval(RemoveUnit trigger)
    {
      // Permanently raises the owner's Order output by 1.
      Unit().Player().Output.Inc(ResourceType.ORDER, 1);
      return new List<Effect>();
    }
  }
}
