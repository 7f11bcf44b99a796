/*
 * Base for rules in the POST_ATTACK phase; like attack rules, such a rule is active only while its
 * unit should attack.
 */
namespace CallersBane.Gameplay {

using static Util;

public abstract class PostAttackPhaseRule : PhaseRule {
  protected PostAttackPhaseRule() { }
  protected PostAttackPhaseRule(Unit unit) : base(unit) { }

  public override bool IsActive() => Unit().ShouldAttack();
  public override Phase GetPhase() => Phase.POST_ATTACK;
}
}
