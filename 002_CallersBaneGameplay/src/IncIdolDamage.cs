/*
 * Adds a fixed amount of extra damage to the same idol whenever this unit's idol damage passes the
 * combat-damage check. The original damage type is reused so the bonus matches the hit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Increases idol damage by N.
  /// </summary>
  public class IncIdolDamage : DealIdolDamageRule
  {
    private readonly int amount;

    public override bool IsTrigger(DamageIdol e)
    {
      // Idol damage that IsCombatDamage rejects gets no bonus.
      return base.IsTrigger(e) && DamageUtil.IsCombatDamage(Game, e.DamageType);
    }

    public IncIdolDamage(int amount)
    {
      this.amount = amount;
    }

    public IncIdolDamage(Unit unit, int amount)
    {
      Init(unit);
      this.amount = amount;
    }

    public override void SetDescArgs(DescBuilder descBuilder)
    {
      descBuilder.Amount(amount);
      base.SetDescArgs(descBuilder);
    }

    public override List<Effect> Eval(DamageIdol di)
    {
      // Uses a null source and an undefined attack type. With amount 1, an idol hit for 2 takes 1
      // more.
      return IdolUtil.GetIdol(Game, di.Idol)
        .Damage(null, AttackType.UNDEFINED, di.DamageType, amount, Unit().Card);
    }
  }
}
