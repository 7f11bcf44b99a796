/*
 * When a non-unit card is played and IsPlayer is false for that event, this deals 2 damage to a
 * random living idol of this unit's opponent, after a play animation.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class MetalWonder : CardPlayedRule
  {
    private const int IDOL_DAMAGE = 2;

    protected override bool IsTrigger(CardPlayed e)
    {
      return !e.Card.IsUnit() && !IsPlayer(e);
    }

    public override bool TriggerAfterDeath()
    {
      // Reports true for the TriggerAfterDeath check.
      return true;
    }

    public override List<Effect> Eval(Effect trigger)
    {
      var effects = new List<Effect>();
      var target = IdolUtil.GetRandomLivingIdolFor(GameUtil.OpponentFor(Unit()));
      // With no living idol, there is no animation and the list is empty.
      if (target != null)
      {
        effects.Add(UnitPlayAnimation.Action(Tile()));
        effects.AddRange(target.Damage(Tile(), IDOL_DAMAGE, Unit().Card));
      }
      return effects;
    }
  }
}
