using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Knockback rule.
  /// Whenever a creature dealt damage, it is moved back a row.
  /// Occupied tiles are swapped with the attacking unit.
  /// </summary>
  public class Knockback : DealDamageRule
  {
    public override List<Effect> Eval(Effect trigger)
    {
      // The cast is valid because only unit damage can trigger this rule.
      var unit = ((DamageUnit)trigger).TargetUnit;
      var back = unit.Tile().Back();
      // If there is no tile behind the target, it is not moved.
      if (back.IsEmpty())
      {
        return new List<Effect>();
      }

      var effects = new List<Effect>();
      var original = back.Get(0);
      // Moves onto the tile if it can be entered; otherwise the two units swap places.
      if (Underfoot.CanEnter(original, Underfoot.Is(unit)))
      {
        effects.AddRange(unit.Tile().MoveUnitOnto(original));
      }
      else
      {
        effects.AddRange(unit.Tile().Swap(original));
      }
      return effects;
    }

    public override bool IsTrigger(DamageIdol e)
    {
      return false;
    }

    public override bool IsTrigger(DamageUnit e)
    {
      // Only creature targets are knocked back.
      return base.IsTrigger(e) && e.TargetUnit.Card.IsCreature();
    }
  }
}
