/*
 * Damage counts as combat damage only when its type has physical kind (COMBAT included) and the
 * current phase is a combat phase. A null attacker never counts.
 */
namespace CallersBane.Gameplay {
public static class DamageUtil {
    public static bool IsCombatDamage(DamageAttr dma) => IsCombatDamage(dma.Attacker, dma.DamageType);
    public static bool IsCombatDamage(Unit unit, DamageType damageType) => unit != null && IsCombatDamage(unit.Game, damageType);
    public static bool IsCombatDamage(Game game, DamageType damageType) => damageType.IsPhysical() && Phases.IsCombat(game.CurrentPhase);
}
}
