/*
 * Base for rules in the ATTACK phase; such a rule is active only while its unit should attack.
 */
namespace CallersBane.Gameplay {

using static Util;

public abstract class AttackPhaseRule : PhaseRule {
  protected AttackPhaseRule() { }
  protected AttackPhaseRule(Unit unit) : base(unit) { }

  public override bool IsActive() => Unit().ShouldAttack();
  public override Phase GetPhase() => Phase.ATTACK;
}
}
