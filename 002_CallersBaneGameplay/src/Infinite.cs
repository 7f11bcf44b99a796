/*
 * Lists six spellings of infinity as distinct enum members.
 */
namespace CallersBane.Gameplay
{
    public enum Infinite
    {
        Inf, Infinite, Infinity, inf, infinite, infinity
    }
}
