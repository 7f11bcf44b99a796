/*
 * Applies the same dominion attack and health bonus as its base, but can target any creature.
 */
namespace CallersBane.Gameplay
{
    public class EssenceGarb : DominionIncApHp
    {
        public EssenceGarb(int ap, int hp)
            : base(ap, hp) { }

        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }
    }
}
