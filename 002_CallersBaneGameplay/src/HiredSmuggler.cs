using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Pull one structure from the deck draw pile.
  /// </summary>
  public class HiredSmuggler : Pillage
  {
    public override List<Effect> Eval(DamageIdol e)
    {
      // Moves the next structure from the draw pile to the hand; no effect is reported for it.
      CardUtil.DrawNextStructure(Unit().Player());
      return new List<Effect>();
    }

  }
}
