/*
 * When an adjacent Human creature is destroyed and its tile is left empty, creates a Husk token on
 * that tile for this unit's card owner.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class HuskSpawner : AnyUnitDestroyedRule
  {
    public override bool IsTrigger(RemoveUnit e)
    {
      return base.IsTrigger(e) &&
      e.Tile.IsEmpty &&
      e.Unit.Card.IsCreature() &&
      e.Unit.IsSubType(SubType.Human) &&
      e.Tile.IsAdjacentTo(Tile());
    }

    protected override List<Effect> Eval(RemoveUnit trigger)
    {

      return UnitUtil.CreateToken(Game, Game.Cards.ByName("Husk"), Unit().Card.Owner, trigger.Tile, null);
    }
  }
}
