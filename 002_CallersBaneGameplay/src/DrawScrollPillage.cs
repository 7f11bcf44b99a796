using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives the player a scroll when this unit damages an idol.
  /// </summary>
  public class DrawScrollPillage : Pillage
  {
    public DrawScrollPillage(Unit unit) : base(unit)
    {
    }

    public override List<Effect> Eval(DamageIdol e)
    {
      // One scroll for every idol hit, whatever the damage amount.
      return Unit().Player().DrawCards(1);
    }
  }
}
