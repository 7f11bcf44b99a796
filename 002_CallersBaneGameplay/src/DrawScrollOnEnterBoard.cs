using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Gives player a scroll when this enters the board.
  /// </summary>
  public class DrawScrollOnEnterBoard : UnitEnterBoardRule
  {
    public override List<Effect> OnEnter()
    {
      // Exactly one scroll each time this enters the board.
      return Unit().Player().DrawCards(1);
    }
  }
}
