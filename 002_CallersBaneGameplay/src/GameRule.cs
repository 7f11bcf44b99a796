/*
 * Base for game rules, which RuleContainer keeps out of its turn-callback list.
 */
namespace CallersBane.Gameplay {

using static Util;

public abstract class GameRule : Rule {
  protected GameRule() { }
}
}
