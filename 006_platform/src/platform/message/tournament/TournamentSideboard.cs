/*
 * Moves cards between the sender's tournament deck and sideboard. Both id lists are parsed with
 * TournamentCheckIn.Ids and must be valid before Rearrange runs through Act.
 */
using System.Collections.Generic;

namespace platform.message.tournament
{
    public class TournamentSideboard : TournamentMessage
    {
        public List<string> deck;
        public List<string> sideboard;

        public override Message Handle()
        {
            var deckIds = TournamentCheckIn.Ids(deck);
            var sideIds = TournamentCheckIn.Ids(sideboard);
            // If either list fails to parse, the request stops before the service is touched; a
            // null list counts as empty.
            if (deckIds == null || sideIds == null)
                return Fail("Invalid card id");
            return Act(s => s.Rearrange(sender.Id().Value, deckIds, sideIds));
        }
    }
}
