/*
 * When this unit's countdown fires, it deals 2 damage to each of the opposing player's idols and
 * gathers every idol's damage effects into one list.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Doomteller rule.
  /// </summary>
  public class Doomteller : UnitCountedDownRule
  {
    public override List<Effect> Eval(Effect trigger)
    {
      List<Effect> effects = new List<Effect>();
      foreach (Idol idol in GameUtil.OpponentFor(Unit().Player()).Board.Idols)
      {
        effects.AddRange(idol.Damage(2, Unit().Card));
      }
      return effects;
    }
  }
}
