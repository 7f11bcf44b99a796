using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Ironclad Reaver rule.
  /// If this damages your opponent's idol, this gains Immune to Damage until the end of opponent's next turn.
  /// </summary>
  public class IroncladReaver : Pillage
  {
    public override List<Effect> Eval(DamageIdol e)
    {
      // Buffs this unit itself on each idol hit.
      return EnchantmentRule.BuffUnit(new BulwarkReaverImmunity(), Unit(), Unit().Card);
    }

    private class BulwarkReaverImmunity : FadingEnchantmentRule
    {
      /// <summary>
      /// Fades after one active turn and shows no fading, unlike the morale buff.
      /// </summary>
      public BulwarkReaverImmunity() : base(1, EnchantmentRule.EvaluateTurn.ACTIVE, false)
      {
      }

      protected override List<Effect> Enchant(Unit unit)
      {
        // Uses the plating modifier for the immunity.
        Add(new Plating.PlatingModifier(unit));
        return new List<Effect>();
      }
    }
  }
}
