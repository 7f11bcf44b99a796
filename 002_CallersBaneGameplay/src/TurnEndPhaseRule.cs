namespace CallersBane.Gameplay {

using static Util;

/// <summary>
/// Rules that run in the MAIN_END phase, with no attack condition.
/// </summary>
public abstract class TurnEndPhaseRule : PhaseRule {
  protected TurnEndPhaseRule() { }
  protected TurnEndPhaseRule(Unit unit) : base(unit) { }

  public override Phase GetPhase() => Phase.MAIN_END;
}
}
