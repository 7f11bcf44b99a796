/*
 * Base for attack rules that name a target area. CanOverride(Unit) reports whether this rule
 * overrides any of another unit's ATTACK-phase rules of a different class, and by default it
 * overrides none.
 */
namespace CallersBane.Gameplay {

using static Util;

public abstract class AttackRule : AttackPhaseRule {
  protected AttackRule() { }
  protected AttackRule(Unit unit) : base(unit) { }

  public abstract TargetArea GetTargetArea();

  public bool CanOverride(Unit unit) {
    foreach (PhaseRule rule in unit.PhaseRules(Phase.ATTACK)) {
      // Ignore comparisons to self
      if (rule.GetType() != GetType()) {
        if (CanOverride((AttackPhaseRule)rule)) {
          return true;
        }
      }
    }
    return false;
  }

  public virtual bool CanOverride(AttackPhaseRule attackRule) {
    return false; // never
  }
}
}
