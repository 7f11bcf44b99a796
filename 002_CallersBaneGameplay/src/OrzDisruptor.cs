using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Whenever a Human unit you control damages a unit, the opponent's Orz idol suffers 2 Magic Damage.
  /// </summary>
  public class OrzDisruptor : AnyUnitDamagedRule
  {
    protected override bool IsTrigger(DamageUnit e)
    {
      // Needs an attacker that is a Human controlled by this unit's owner.
      return base.IsTrigger(e) && e.AttackerUnit != null && e.AttackerUnit.Player() == Unit().Player() && e.AttackerUnit.IsSubType(SubType.Human);
    }

    protected override List<Effect> Eval(DamageUnit trigger)
    {
      // The damage goes to the idol facing the attacker, not a random one.
      return IdolUtil.GetOpposingIdolFor(trigger.AttackerUnit).Damage(2, Unit().Card);
    }
  }
}
