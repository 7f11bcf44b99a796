namespace CallersBane.Server.Balance
{
    /// <summary>
    /// The competitive-game tables: ordinary game rows and card rows.
    /// </summary>
    public interface ICompetitiveGameStore
    {
        /// <summary>True once the tables exist.</summary>
        bool Available { get; }

        /// <returns>Where this game sits in a bracket, or null when it is not a tournament game.</returns>
        TournamentGameRef FindTournamentGame(long gameId);

        /// <summary>Writes the ordinary row and its card rows.</summary>
        void Save(CompetitiveGameRecord record);
    }
}
