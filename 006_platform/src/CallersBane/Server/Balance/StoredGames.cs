using CallersBane.Gameplay;

namespace CallersBane.Server.Balance
{
    /// <summary>Which seat a card or a card event belongs to.</summary>
    public enum Seat
    {
        /// <summary>The white seat.</summary>
        White,
        /// <summary>The other seat.</summary>
        Black
    }

    /// <summary>
    /// Lets LoginNetworkLog record logins without depending on the concrete table.
    /// </summary>
    public interface ILoginNetworkStore
    {
        bool Available { get; }
        void Record(int profileId, string networkMarker, long at);
    }
}
