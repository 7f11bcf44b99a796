/*
 * Maps the few card names that have a sprite bundled with the game to that sprite's resource path,
 * and says whether a card's sprite is at hand without loading anything else.
 */
namespace CallersBane.Client.Expansion.UnitSprites
{
    public static class ShippedUnitSprites
    {
        /// <summary>The bundled sprite resource for a card the game ships one for, else <c>null</c>.</summary>
        public static string For(string cardName)
        {
            string sprite;
            // The match is exact and case-sensitive. A null name falls through to the default and
            // gives null.
            switch (cardName)
            {
                case "Static Snare": sprite = "UnitSprites/static-snare"; break;
                case "Blighted Ground": sprite = "UnitSprites/blighted-ground"; break;
                case "Totemwarden": sprite = "UnitSprites/totemwarden"; break;
                case "Serpent's Maw": sprite = "UnitSprites/serpent-s-maw"; break;
                case "Serpent's Coil": sprite = "UnitSprites/serpent-s-coil"; break;
                default: sprite = null; break;
            }
            return sprite;
        }

        public static bool LoadsAtOnce(string cardName, bool bundleOnDisk)
        {
            // True when the sprite is bundled or when bundleOnDisk is set. Both operands are
            // evaluated.
            return For(cardName) != null | bundleOnDisk;
        }
    }
}
