using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Decrement countdown of all the adjacent units by 1.
  /// </summary>
  public class ImperialScepter : Resonance
  {
    protected sealed override List<Effect> Eval(CardPlayed trigger)
    {
      var effects = new List<Effect>();
      // Only adjacent units with a countdown above zero are reduced, so none goes below zero here.
      foreach (var unit in Tile().Adjacent().UnitFilter().AcAboveZero())
      {
        effects.AddRange(unit.ModifyAc(-1));
      }
      return effects;
    }
  }
}
