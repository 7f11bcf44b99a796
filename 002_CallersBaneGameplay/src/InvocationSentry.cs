using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Invocation Sentry rule.
  /// Whenever a lingering Spell is cast, this deals 2 Magic Damage to an idol controlled by the opponent.
  /// </summary>
  public class InvocationSentry : CardPlayedRule
  {
    protected override bool IsTrigger(CardPlayed e)
    {
      return e.Card.IsSpell() && e.Card.IsSubType(SubType.Lingering);
    }
    public override List<Effect> Eval(Effect trigger)
    {
      CardPlayed card = (CardPlayed)trigger;
      // Only living idols of the opponent are candidates.
      List<Idol> idols = new List<Idol>();
      foreach (var idol in GameUtil.OpponentFor(Unit().Player()).Board.Idols)
      {
        if (!idol.IsDestroyed())
        {
          idols.Add(idol);
        }
      }
      // If every opposing idol is destroyed, nothing happens.
      if (idols.Count == 0)
      {
        return new List<Effect>();
      }
      // Picks one idol at random; each living idol is equally likely.
      int rnd = RandomUtil.Rnd(idols.Count);
      return idols[rnd].Damage(2, Unit().Card);
    }
  }
}
