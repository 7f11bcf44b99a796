/*
 * When this unit deals damage, it heals itself by a fixed amount at its own tile, credited to its
 * card. The same amount fills the card text.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Heals its unit by the amount when it deals damage.
  /// </summary>
  public class HealOnDamage : DealDamageRule
  {
    private readonly int amount;

    public HealOnDamage(int amount)
    {
      this.amount = amount;
    }

    public override bool IsTrigger(Effect trigger)
    {
      return base.IsTrigger(trigger);
    }

    public override List<Effect> Eval(Effect trigger)
    {
      // The configured amount is passed straight through, so amount 2 restores 2 HP.
      return Unit().Heal(Tile(), amount, Unit().Card);
    }

    public override void SetDescArgs(DescBuilder descBuilder)
    {
      descBuilder.Amount(amount);
      base.SetDescArgs(descBuilder);
    }
  }
}
