using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Destroys the idol this unit damages.
  /// </summary>
  public class IdolBreaker : Pillage
  {
    public override List<Effect> Eval(DamageIdol di)
    {
      // A null trigger yields no effects.
      if (di == null)
      {
        return new List<Effect>();
      }

      // Destroys the whole idol, whatever the damage amount was.
      return IdolUtil.GetIdol(Game, di.Idol).Kill(Unit().Card);
    }
  }
}
