/*
 * The rule RuleFactory falls back to for placing a unit card. It offers the tiles on the acting
 * player's board that Underfoot lets this card type enter, and it lets Underfoot units be selected
 * regardless of modifiers. On evaluation it tramples the chosen tile, creates the unit, then
 * passes anything Trample preserved to Underfoot.Entered along with the tile's unit.
 */
namespace CallersBane.Gameplay {
using System.Collections.Generic;

using static Util;

public sealed class UnitPlacementRule : SelectableTileRule {
  protected override SelectableTiles SelectableTilesRaw() {
    return new SelectableTiles(
        Underfoot.Enterable(Player().Board.Tiles(), Underfoot.Is(Card().Type)));
  }

  public override TargetArea GetTargetArea() { return TargetArea.TILE; }

  protected override bool CanSelect(Unit unit) {
    return Underfoot.Is(unit) || base.CanSelect(unit);
  }

  protected override List<Effect> Evaluate(DataMap data) {
    var t = data.Tile1(Game);
    var effects = new List<Effect>();
    var preserved = Underfoot.Trample(t, Card(), effects);
    effects.AddRange(Unit.CreateUnit(Game, Card(), t));
    if (preserved.Count > 0 && t.Unit != null) {
      effects.AddRange(Underfoot.Entered(preserved, t.Unit));
    }
    return effects;
  }
}
}
