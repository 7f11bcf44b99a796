/*
 * Modifier that gives every Human unit, with no side check, the given Resistance value.
 */
namespace CallersBane.Gameplay
{
    public class GlobalResistance : Modifier
    {
        public GlobalResistance(int armor) : base(new SubTypeTarget(SubType.Human), new Resistance(armor))
        {
        }
    }
}
