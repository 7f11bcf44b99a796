using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// When any of your other Gravelock units are damaged, this unit's countdown is decreased by 1.
  /// </summary>
  public class GravelockFreak : AnyUnitDamagedRule
  {
    protected override bool IsTrigger(DamageUnit e)
    {
      // Counts damage only to other Gravelock units owned by the same player; damage to this unit
      // does not count.
      return e.TargetUnit != Unit() && e.TargetUnit.IsSubType(SubType.Gravelock) && e.TargetUnit.Player() == Unit().Player();
    }

    protected override List<Effect> Eval(DamageUnit trigger)
    {
      return Unit().ModifyAc(-1);
    }
  }
}
