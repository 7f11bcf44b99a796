/*
 * Lists resource types; SacrificeType repeats them and adds CARDS.
 */
namespace CallersBane.Gameplay
{
    public enum ResourceType
    {
        DECAY, ORDER, ENERGY, GROWTH, SPECIAL
    }

    public enum SacrificeType
    {
        DECAY, ORDER, ENERGY, GROWTH, SPECIAL, CARDS
    }

}
