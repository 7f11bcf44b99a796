/*
 * When the countdown fires, kills this unit and then makes two attempts to create a Nog token for
 * the card's owner on tiles adjacent to this one.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class NogNest : UnitCountedDownRule
  {
    /// <summary>
    /// This is the number of token attempts, and each attempt uses the same adjacent tile set.
    /// </summary>
    private const int MaxSpawnedNogs = 2;
    public override List<Effect> Eval(Effect trigger)
    {
      List<Effect> effects = new List<Effect>();
      effects.AddRange(Unit().Kill(Unit().Card));
      Card card = Unit().Card;
      TileSet tiles = Tile().Adjacent();
      for (int i = 0; i < MaxSpawnedNogs; i++)
      {
        effects.AddRange(UnitUtil.CreateToken(
          Game,
          Game.Cards.ByName("Nog"),
          card.Owner,
          tiles,
          null
        ));
      }
      return effects;
    }
  }
}
