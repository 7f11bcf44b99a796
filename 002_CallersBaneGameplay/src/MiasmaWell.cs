using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Miasma Well rule.
  /// At the end of your turn, 1 creature is chosen.
  /// It gets Poison.
  /// </summary>
  public class MiasmaWell : UnitCountedDownRule
  {
    public override List<Effect> Eval(Effect effect)
    {
      // The target is chosen from the opponent's creatures.
      var owner = GameUtil.OpponentFor(Unit().Player());
      var target = owner.UnitFilter().Creatures().Choice();
      var effects = new List<Effect>();
      // If the opponent has no creature, nothing happens, not even the animation.
      if (target != null)
      {
        effects.Add(UnitPlayAnimation.Action(Tile()));
        effects.Add(UnitPlayAnimation.Hit(target.Tile()));
        effects.AddRange(EnchantmentRule.BuffUnit(new PoisonEnchantment(), target, Unit().Card));
      }
      return effects;
    }
  }
}
