using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Flesh Animator rule.
  /// Your Undead units get -1 AC when this counts down.
  /// </summary>
  public class FleshAnimator : UnitCountedDownRule
  {
    public override List<Effect> Eval(Effect trigger)
    {
      var effects = new List<Effect>();
      // Only the owner's Undead units are affected; an AC change of -1 can trigger their
      // countdown.
      foreach (var unit in Unit().Player().UnitFilter().SubType(SubType.Undead))
      {
        effects.AddRange(unit.ModifyAc(-1));
      }
      return effects;
    }
  }
}
