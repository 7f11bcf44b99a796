using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// When this destroys a unit, heal it to maximum HP.
  /// </summary>
  public class HealVampire : UnitKilledTargetRule
  {
    protected override bool IsTrigger(TerminateUnit trigger)
    {
      return base.IsTrigger(trigger);
    }
    protected override List<Effect> Eval(TerminateUnit effect)
    {
      // Heals with no amount given, which matches the described full heal to maximum HP.
      return Unit().Heal(Tile(), Unit().Card);
    }
  }
}
