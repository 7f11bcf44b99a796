/*
 * True dominion needs at least one destroyed opponent idol. Plain dominion also holds when the
 * DOMINION modifier rules, applied to a base of 0, give a positive value.
 */
namespace CallersBane.Gameplay {
public static class Dominion {
    public static bool IsTrueDominion(Player player) => GameUtil.OpponentFor(player).Board.CountDestroyedIdols() > 0;
    public static bool IsTrueDominion(Unit unit) => IsTrueDominion(unit.Player());
    public static bool IsDominion(Player player) => IsTrueDominion(player) || player.Game.Rules.ApplyModifierRulesFor(ModifierType.DOMINION, null, null, 0) > 0;
    public static bool IsDominion(Unit unit) => IsDominion(unit.Player());
}
}
