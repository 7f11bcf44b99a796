/*
 * Lists nine modifier types, from HP, AP and AC to DOMINION.
 */
namespace CallersBane.Gameplay;

public enum ModifierType
{
    HP, AP, AC, DAMAGE, SELECTABLE, AFFECTABLE, SUBTYPES, ABILITY_USAGE, DOMINION
}
