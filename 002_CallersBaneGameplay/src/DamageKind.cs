/*
 * Lists five damage kinds, from PHYSICAL and MAGICAL to POISON.
 */
namespace CallersBane.Gameplay
{
    public enum DamageKind
    {
        PHYSICAL, MAGICAL, PURE, TERMINAL, POISON
    }
}
