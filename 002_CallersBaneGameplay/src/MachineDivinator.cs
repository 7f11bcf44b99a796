using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Machine Divinator rule.
  /// On your turn end, 1 AC damage is deals to 1 structure.
  /// </summary>
  public class MachineDivinator : UnitCountedDownRule
  {
    public override List<Effect> Eval(Effect trigger)
    {
      var units = new List<Unit>();
      foreach (Unit unit in Unit().Player().UnitFilter().Structures())
      {
        // Only the owner's structures with a countdown above 0 are candidates.
        if (unit.AcEnabled() && unit.Ac() > 0)
        {
          units.Add(unit);
        }
      }

      var effects = new List<Effect>();
      if (units.Count > 0)
      {
        // Any structure
        effects.AddRange(units[RandomUtil.Rnd(units.Count)].ModifyAc(-1));
      }
      return effects;
    }
  }
}
