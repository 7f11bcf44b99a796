using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Nuru rule.
  /// At the end of your turn, you summon 2 Husks on empty tiles.
  /// Those Husks can only act once.
  /// </summary>
  public class Nuru : UnitCountedDownRule
  {
    public override List<Effect> Eval(Effect trigger)
    {
      Card card = Unit().Card;
      // Husks may spawn on any tile of this unit's board.
      TileSet tiles = Tile().Board.Tiles();
      List<Effect> effects = new List<Effect>();
      for (int i = 0; i < 2; i++)
      {
        effects.AddRange(UnitUtil.CreateToken(
          Game,
          Game.Cards.ByName("Husk"),
          card.Owner,
          tiles,
          unitCreated
        ));
      }
      return effects;
    }

    private static readonly IUnitCreated unitCreated = new NuruUnitCreated();

    private sealed class NuruUnitCreated : UnitCreated
    {
      public override List<Effect> OnUnitCreated(Unit unit)
      {
        // Each Husk gets a rule to die after it attacks, and its countdown is set to 0 so it can
        // act right away.
        unit.Rules().Add(new DieAfterAttack(unit));
        return unit.SetAc(0);
      }
    }
  }
}
