using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Destroys this unit when its countdown has reach 0.
  /// </summary>
  public class DestroyOnZeroAc : UnitCountedDownRule
  {
    public sealed override List<Effect> Eval(Effect trigger)
    {
      // The kill is credited to this unit's own card as its source.
      return Unit().Kill(Unit().Card);
    }
  }
}
