namespace CallersBane.Server.Balance
{
    /// <summary>How a competitive game is counted.</summary>
    public enum CompetitiveGameKind
    {
        /// <summary>A ranked match.</summary>
        RANKED,
        /// <summary>A tournament match.</summary>
        TOURNAMENT
    }
}
