/*
 * When this unit is destroyed, picks one opposing creature and applies a poison enchantment to it,
 * credited to this card. With no target, it returns an empty list.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class InfestedHusk : UnitDestroyedRule
  {
    protected override List<Effect> Eval(RemoveUnit trigger)
    {
      var target = GameUtil.OpponentFor(Unit().Player()).UnitFilter().Creatures().Choice();

      if (target == null)
      {
        return new List<Effect>();
      }

      return EnchantmentRule.BuffUnit(new PoisonEnchantment(), target, Unit().Card);
    }
  }
}
