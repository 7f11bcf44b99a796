namespace CallersBane.Gameplay {

using static Util;

/// <summary>
/// Rules that run in the MAIN_BEGIN phase, with no attack condition.
/// </summary>
public abstract class TurnBeginPhaseRule : PhaseRule {
  protected TurnBeginPhaseRule() { }
  protected TurnBeginPhaseRule(Unit unit) : base(unit) { }

  public override Phase GetPhase() => Phase.MAIN_BEGIN;
}
}
