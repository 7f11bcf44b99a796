/*
 * Kills this unit after it damages another unit. The trigger accepts a unit-damage event only when
 * this unit was the attacker, and the kill is credited to its own card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// When this unit deals damage - dies.
  /// </summary>
  public class DieOnDealDamage : DealDamageRule
  {
    public DieOnDealDamage()
    {
    }
    public DieOnDealDamage(Unit unit)
    {
      Init(unit);
    }

    public override bool IsTrigger(DamageUnit e)
    {
      return Unit().Equals(e.AttackerUnit);
    }

    public override List<Effect> Eval(Effect trigger)
    {
      return Unit().Kill(Unit().Card);
    }
  }
}
