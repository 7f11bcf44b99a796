using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Sets AC to zero when this is summoned.
  /// </summary>
  public class Haste : UnitEnterBoardRule
  {

    public Haste()
    {

    }

    public Haste(Unit unit)
    {
      Init(unit);
    }

    public override bool CanApplyTo(Unit unit)
    {
      // Applies only to units that have a countdown.
      return unit.AcEnabled();
    }

    public override List<Effect> OnEnter()
    {
      // Sets the countdown to 0 on entry so the unit can act right away.
      return Unit().SetAc(0);
    }
  }
}
