/*
 * Repeats the triggering idol damage on the same idol, credited to this card, so an idol hit for 3
 * takes 3 more.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Doubles idol damage.
  /// </summary>
  public class DoubleIdolDamage : DealIdolDamageRule
  {
    public DoubleIdolDamage()
    {
    }

    public DoubleIdolDamage(Unit unit)
    {
      Init(unit);
    }

    public override List<Effect> Eval(DamageIdol di)
    {
      return IdolUtil.GetIdol(Game, di.Idol).Damage(di.Amount, Unit().Card);
    }
  }
}
