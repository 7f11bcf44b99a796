using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Increase countdown on enemy unit when it deals damage to anything.
  /// </summary>
  public class IncCountdownOnDealDamage : DealDamageRule
  {
    public override bool IsTrigger(DamageUnit e)
    {
      // Skips targets that are already removed, such as units killed by this same hit.
      return Unit().Equals(e.AttackerUnit) && !e.TargetUnit.IsRemoved();
    }

    public override bool IsTrigger(DamageIdol e)
    {
      // Idol damage never triggers this.
      return false;
    }

    public override List<Effect> Eval(Effect trigger)
    {
      // The cast is valid because only unit damage can trigger this rule.
      return ((DamageUnit)trigger).TargetUnit.ModifyAc(1);
    }
  }
}
