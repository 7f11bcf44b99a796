/*
 * A poison enchantment, 1 damage per turn, that may only target creatures.
 */
namespace CallersBane.Gameplay {
    public class RangersBane : PoisonEnchantment {
        
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
    }
}
