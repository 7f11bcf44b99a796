/*
 * Sets whether the sender's tournament necklace is hidden. It goes straight to a new
 * TournamentStore rather than the service, and fails with the Off text when the store is not
 * available.
 */
using CallersBane.Server.Tournament;

namespace platform.message.tournament
{
    public class TournamentNecklace : TournamentMessage
    {
        public bool hidden;

        public override Message Handle()
        {
            var store = new TournamentStore();
            if (!store.Available)
                return Fail(Off);
            store.SetNecklaceHidden(sender.Id().Value, hidden);
            return Ok();
        }
    }
}
