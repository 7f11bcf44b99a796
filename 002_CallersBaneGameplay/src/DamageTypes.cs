/*
 * Sorts damage types into kinds and derives which defences each kind ignores. Armor only stops
 * physical damage, magic resistance only stops magical damage, and reduction applies to every kind
 * except pure and terminal.
 */
namespace CallersBane.Gameplay
{
    public static class DamageTypes
    {
        /// <summary>
        /// COMBAT counts as physical; any type not listed here becomes PURE.
        /// </summary>
        public static DamageKind Kind(this DamageType t) => t switch
        {
            DamageType.PHYSICAL or DamageType.COMBAT => DamageKind.PHYSICAL,
            DamageType.MAGICAL => DamageKind.MAGICAL,
            DamageType.TERMINAL => DamageKind.TERMINAL,
            DamageType.POISON => DamageKind.POISON,
            _ => DamageKind.PURE,
        };

        public static bool IsPoison(this DamageType t) => t.Kind() == DamageKind.POISON;

        public static bool IsTerminal(this DamageType t) => t.Kind() == DamageKind.TERMINAL;

        public static bool IsPhysical(this DamageType t) => t.Kind() == DamageKind.PHYSICAL;

        public static bool BypassArmor(this DamageType t) => t.Kind() != DamageKind.PHYSICAL;

        public static bool BypassMagicResistance(this DamageType t) => t.Kind() != DamageKind.MAGICAL;

        /// <summary>
        /// Example: POISON bypasses armor and magic resistance but not reduction.
        /// </summary>
        public static bool BypassReduction(this DamageType t) => t.Kind() is DamageKind.PURE or DamageKind.TERMINAL;
    }
}
