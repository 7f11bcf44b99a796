/*
 * Matches any target and builds a plain Player from the given profile id, deck and color.
 */
namespace CallersBane.Gameplay
{
    public class DefaultPlayerSetup : PlayerSetup
    {
        public bool IsFor(Target target)
        {
            return true;
        }

        public Player GetPlayer(int profileId, Deck deck, PlayerColor color)
        {
            return new Player(profileId, deck, color);
        }
    }
}
