/*
 * Lists seven damage types, with SUPERIOR, COMBAT and CURSE absent from DamageKind.
 */
namespace CallersBane.Gameplay;

public enum DamageType
{
    PHYSICAL, MAGICAL, SUPERIOR, TERMINAL, COMBAT, POISON, CURSE
}
