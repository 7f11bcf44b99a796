/*
 * Copies a CardSnapshot's card id, type id and level into plain public fields for sending to the
 * client.
 */
using CallersBane.Server.Tournament;

namespace platform.message.tournament
{
    public class TournamentCardView
    {
        public long id;
        public int typeId;
        public int level;

        public TournamentCardView(CardSnapshot card)
        {
            id = card.CardId;
            typeId = card.TypeId;
            level = card.Level;
        }
    }
}
