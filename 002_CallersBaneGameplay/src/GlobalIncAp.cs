/*
 * Modifier that gives every Human unit, with no side check, the given Ap increase.
 */
namespace CallersBane.Gameplay
{
    public class GlobalIncAp : Modifier
    {
        public GlobalIncAp(int amount) : base(new SubTypeTarget(SubType.Human), new IncAp(amount))
        {
        }
    }
}
