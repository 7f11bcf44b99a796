/*
 * When this unit is destroyed, its owner draws count cards. count is 1 unless the int constructor
 * sets it, and it also fills the card text.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives player scroll after dying.
  /// </summary>
  public class DrawScrollOnDeath : UnitDestroyedRule
  {
    private readonly int count;

    public DrawScrollOnDeath() : this(1)
    {

    }

    /// <summary>
    /// Binding to a unit through this constructor keeps the default of one card.
    /// </summary>
    public DrawScrollOnDeath(Unit u) : base(u)
    {
      count = 1;
    }

    public DrawScrollOnDeath(int count)
    {
      this.count = count;
    }

    protected override List<Effect> Eval(RemoveUnit trigger)
    {
      return Unit().Player().DrawCards(count);
    }

    public override void SetDescArgs(DescBuilder descBuilder)
    {
      descBuilder.Amount(count);
      // The "S" argument pluralises the text: count 1 gives "" and count 2 gives "s".
      descBuilder.Set("S", count == 1 ? "" : "s");
      base.SetDescArgs(descBuilder);
    }
  }
}
