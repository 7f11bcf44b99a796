/*
 * Lets a unit rule report a numeric value for the AI.
 */
namespace CallersBane.Gameplay
{
    public interface IAiValuedUnitRule
    {
        double AiValue();
    }
}
