/*
 * Empty sealed game rule that RuleFactory registers under the name "nocountdown".
 */
namespace CallersBane.Gameplay {

using static Util;

public sealed class NoCountdown : GameRule {
}
}
