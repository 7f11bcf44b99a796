/*
 * Checks whether a rule set has a Pillage event rule, or any rule whose display name starts with
 * "Dominion:"; a rule with no Game counts as false.
 */
namespace CallersBane.Gameplay {
using System.Linq; // for Any.
using System; // for Func.

public static class RuleUtil {

  public static bool HasPillage(IRules rules) {
    return rules.EventRules().Any(r => r is Pillage);
  }

  public static bool HasDominion(Rule rule) {
    var displayName = rule.Game?.Cards.RuleDisplayName(rule.Id());
    return displayName != null && displayName.StartsWith("Dominion:", StringComparison.Ordinal);
  }

  public static bool HasDominion(RuleContainer rules) {
    return rules.Rules().Any(HasDominion);
  }

}
}
