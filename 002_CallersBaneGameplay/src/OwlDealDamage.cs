/*
 * When this unit deals damage, each of the owner's units of the card type named Sister of the Owl
 * gains 1 attack directly.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class OwlDealDamage : DealDamageRule
  {
    public override List<Effect> Eval(Effect trigger)
    {
      foreach (var u in Unit().Player().UnitFilter().CardType(Game.Cards.ByName("Sister of the Owl")))
      {
        u.ModifyAp(1);
      }
      return new List<Effect>();
    }

    /// <summary>
    /// Reports true for the TriggerAfterDeath check.
    /// </summary>
    public override bool TriggerAfterDeath()
    {
      return true;
    }
  }
}
