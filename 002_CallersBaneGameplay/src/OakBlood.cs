/*
 * A health enchantment of 6 that may only target creatures.
 */
namespace CallersBane.Gameplay {
    public class OakBlood : HpEnch {
    
        public OakBlood() : base(6) {}
        
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
    }
}
