/*
 * When this unit is destroyed while its owner is the passive player, each of the owner's units
 * that has countdown enabled and non-negative card attack gets a fading enchantment. The nested
 * enchantment adds 2 attack through an IncAp modifier.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives +2 Attack to your soldiers when this dies during the opponent's turn.
  /// </summary>
  public class FrostBeardMoraleBoost : UnitDestroyedRule
  {
    public override bool IsTrigger(RemoveUnit e)
    {
      // The death counts only when the destroyed unit's owner is the game's passive player.
      return base.IsTrigger(e) && e.Unit.Game.PassivePlayer == e.Unit.Player();
    }

    protected override List<Effect> Eval(RemoveUnit trigger)
    {
      var effects = new List<Effect>();
      foreach (var unit in Unit().Player().Units())
      {
        // Units without countdown, or whose card type has negative attack, are skipped.
        if (unit.AcEnabled() && unit.Card.Type.Ap >= 0)
        {
          effects.AddRange(EnchantmentRule.BuffUnit(new FrostBeardMoraleEnchantment(), unit, Unit().Card));
        }
      }
      return effects;
    }

    internal class FrostBeardMoraleEnchantment : FadingEnchantmentRule
    {
      /// <summary>
      /// The enchantment fades with a duration of 1, counted on the active turn.
      /// </summary>
      public FrostBeardMoraleEnchantment() : base(1, EnchantmentRule.EvaluateTurn.ACTIVE, true)
      {
      }

      protected override List<Effect> Enchant(Unit unit)
      {
        Add(new IncAp(unit, 2));
        return new List<Effect>();
      }
    }

  }
}
