/*
 * Applies to one chosen target and builds a Player with two separate WildPermanentResources
 * objects alongside the profile id, deck and color.
 */
namespace CallersBane.Gameplay
{
    public class WildPlayerSetup : PlayerSetup
    {
        private readonly Target target;

        public WildPlayerSetup(Target target)
        {
            this.target = target;
        }

        public bool IsFor(Target target)
        {
            return this.target == target;
        }

        public Player GetPlayer(int profileId, Deck deck, PlayerColor color)
        {
            return new Player(profileId, deck, color, new WildPermanentResources(), new WildPermanentResources());
        }
    }
}
