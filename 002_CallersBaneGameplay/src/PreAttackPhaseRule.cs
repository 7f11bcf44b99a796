/*
 * Base for rules in the PRE_ATTACK phase; like attack rules, such a rule is active only while its
 * unit should attack.
 */
namespace CallersBane.Gameplay {

using static Util;

public abstract class PreAttackPhaseRule : PhaseRule {
  protected PreAttackPhaseRule() { }
  protected PreAttackPhaseRule(Unit unit) : base(unit) { }

  public override bool IsActive() => Unit().ShouldAttack();
  public override Phase GetPhase() => Phase.PRE_ATTACK;
}
}
