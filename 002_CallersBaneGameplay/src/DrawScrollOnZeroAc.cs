using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives player scrolls when the countdown of the unit with this rule reaches 0.
  /// </summary>
  public class DrawScrollOnZeroAc : UnitCountedDownRule
  {
    private readonly int count;

    public DrawScrollOnZeroAc() : this(1)
    {

    }

    public DrawScrollOnZeroAc(int count)
    {
      this.count = count;
    }

    public sealed override List<Effect> Eval(Effect trigger)
    {
      // Draws the fixed count from construction, 1 by default, each time the countdown fires.
      return Unit().Player().DrawCards(count);
    }

    public override void SetDescArgs(DescBuilder descBuilder)
    {
      descBuilder.Amount(count);
      // The suffix is an "s" for any count other than 1.
      descBuilder.Set("S", count == 1 ? "" : "s");
      base.SetDescArgs(descBuilder);
    }
  }
}
