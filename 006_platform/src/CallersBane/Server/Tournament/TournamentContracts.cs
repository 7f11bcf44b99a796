using System.Collections.Generic;

namespace CallersBane.Server.Tournament
{
    public interface ITournamentGameHooks
    {
        /// <summary>
        /// Returns the deck and passes the tournament id back through the out parameter.
        /// </summary>
        DeckArrangement CurrentDeck(int profileId, out long tournamentId);
        void GameStarted(long tournamentId, int matchNo, int gameNo, long gameId);
        /// <summary>
        /// GameEnded carries the same bracket position as GameStarted, plus the winner's profile id
        /// and a played flag.
        /// </summary>
        void GameEnded(long tournamentId, int matchNo, int gameNo, long gameId, int winnerProfileId, bool played);
    }

    /// <summary>
    /// Start takes the bracket match together with turn and bank times in seconds.
    /// </summary>
    public interface ITournamentGames
    {
        void Start(long tournamentId, BracketMatch match, int turnSeconds, int bankSeconds);
        bool HasGame(long gameId);
        void LeaveQueues(int profileId);
    }

    public interface ITournamentPlayers
    {
        string Name(int profileId);
        int IdOf(string name);
        bool IsOnline(int profileId);
        bool IsInGame(int profileId);
        int RankedWins(int profileId);
        int Gold(int profileId);
        void TakeGold(int profileId, int amount);
        void GiveGold(int profileId, int amount);
        List<CardSnapshot> DeckCards(int profileId, string deckName);
        List<CardSnapshot> OwnedCards(int profileId, IEnumerable<long> cardIds);
        string TypeName(int typeId);
        void Tell(int profileId, string text);
        void Announce(string text);
    }

    /// <summary>
    /// Store contract for tournaments, entrants, per-game bracket rows and winners, finishes and a
    /// per-profile necklace visibility flag, with its own Commit.
    /// </summary>
    public interface ITournamentStore
    {
        void Commit();
        bool Available { get; }
        TournamentRecord FindOpen();
        TournamentRecord FindLastClosed();
        TournamentRecord Find(long id);
        long Insert(TournamentRecord tournament);
        void Update(TournamentRecord tournament);
        List<EntrantRecord> Entrants(long tournamentId);
        void Save(EntrantRecord entrant);
        void Remove(long tournamentId, int profileId);
        void RecordGame(long gameId, long tournamentId, int matchNo, int gameNo);
        void SetGameWinner(long gameId, int winnerId);
        bool IsTournamentGame(long gameId);
        List<Finish> Finishes(int profileId);
        bool NecklaceHidden(int profileId);
        void SetNecklaceHidden(int profileId, bool hidden);
    }

    /// <summary>
    /// The state and phase enums carry explicit numbers, so stored values keep their meaning if
    /// members are reordered.
    /// </summary>
    public enum MatchState
    {
        WAITING = 0,
        READY_CHECK = 1,
        STARTING = 2,
        PLAYING = 3,
        DONE = 4
    }

    public enum Tooth
    {
        GOLD = 0,
        SILVER = 1,
        BRONZE = 2
    }

    public enum TournamentPhase
    {
        SIGNUP = 0,
        CHECKIN = 1,
        RUNNING = 2,
        FINISHED = 3,
        CANCELLED = 4
    }
}
