/*
 * On entering the board, gives each adjacent unit that has an attack rule an enchantment that
 * raises its attack by amount until end of turn. amount is 1 unless the int constructor sets it.
 * The nested enchantment applies the increase through an IncAp modifier and supplies its own name
 * and text.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// AP of the other adjacent unit units are increased by 1 until end of turn.
  /// </summary>
  public class InspireAp : UnitEnterBoardRule
  {
    private readonly int amount;

    /// <summary>
    /// Chains to the parameterless constructor, so amount is 1 before the unit is bound.
    /// </summary>
    public InspireAp(Unit unit) : this()
    {
      Init(unit);
    }

    public InspireAp() : this(1)
    {

    }

    public InspireAp(int amount)
    {
      this.amount = amount;
    }

    public override bool IsTrigger(SummonUnit e)
    {
      // No bonus is given if this unit is already removed when its summon event is handled.
      return base.IsTrigger(e) && !Unit().IsRemoved();
    }

    public override List<Effect> OnEnter()
    {
      var effects = new List<Effect>();
      foreach (var unit in Unit().Tile().Adjacent().FilterUnits())
      {
        // Adjacent units without an attack rule get nothing.
        if (unit.HasAttackRule())
        {
          effects.AddRange(EnchantmentRule.BuffUnit(new InspireAttackEnchantment(amount), unit, Unit().Card));
        }
      }
      return effects;
    }

    internal class InspireAttackEnchantment : UntilEndOfTurnEnchantment
    {
      private readonly int amount;

      public InspireAttackEnchantment(int amount)
      {
        this.amount = amount;
      }

      protected override List<Effect> Enchant(Unit unit)
      {
        Add(new IncAp(unit, amount));
        return new List<Effect>();
      }

      public override EnchantmentInfo GetEnchantmentInfo()
      {
        // With amount 2, the text reads "This unit's Attack is increased by 2 until end of turn."
        return new EnchantmentInfo(
          "Inspired",
          "This unit's Attack is increased by " + amount + " until end of turn.",
          GetEnchantmentType());
      }
    }

    public override void SetDescArgs(DescBuilder descBuilder)
    {
      // A signed amount is used in the card text.
      descBuilder.SignedAmount(amount);
      base.SetDescArgs(descBuilder);
    }
  }
}
