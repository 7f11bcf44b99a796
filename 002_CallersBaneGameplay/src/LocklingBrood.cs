using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Lockling Brood rule.
  /// This is destroyed upon suffering the effect of any Enchantments or Spells.
  /// </summary>
  public class LocklingBrood : EventRule
  {
    public override bool IsTrigger(Effect e)
    {
      if (!(e is SelectedTiles))
      {
        return false;
      }

      var s = (SelectedTiles)e;
      // Only spells or enchantments that target tiles are counted.
      if (TargetAreas.IsTileTarget(s.Area))
      {
        if (s.Card.IsEnchantment() || s.Card.IsSpell())
        {
          // Fires only when this unit's tile is among those selected.
          return s.Tiles.Contains(Unit().Tile());
        }
      }

      return false;
    }

    public override List<Effect> Eval(Effect trigger)
    {
      return Unit().Kill(Unit().Card);
    }
  }
}
