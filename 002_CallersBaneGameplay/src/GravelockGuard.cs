/*
 * When this unit damages an idol, it picks one opposing unit with at least 1 HP and deals 1 combat
 * damage to it. If none qualifies, it returns an empty list.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gravelock Guard rule.
  /// </summary>
  public class GravelockGuard : Pillage
  {
    public override List<Effect> Eval(DamageIdol e)
    {
      var target = GameUtil.OpponentFor(Unit().Player())
        .UnitFilter().Custom(AliveFilter).Choice();

      // A null choice is treated as having no target.
      if (target == null)
      {
        return new List<Effect>();
      }

      return target.Damage(AttackType.UNDEFINED, DamageType.COMBAT, 1, Unit().Card);
    }

    /// <summary>
    /// This is one shared static filter. Units at 0 HP are excluded, while a unit at 1 HP still
    /// passes because the test is &gt;= 1.
    /// </summary>
    private static readonly UnitFilter.IUnitFilter AliveFilter = new MinimumHp(1).Include;

    private class MinimumHp
    {
      private readonly int minimumHp;

      public MinimumHp(int minimumHp)
      {
        this.minimumHp = minimumHp;
      }

      public bool Include(Unit unit)
      {
        return unit.Hp() >= minimumHp;
      }
    }
  }
}
