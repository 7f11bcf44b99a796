namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// Where the running tournament is, without reaching into the server it lives in</summary>
    public sealed class TournamentRegistry
    {
        /// <summary>
        /// Fields are volatile because the host thread sets them and other threads read them; each
        /// can be null while stopped.
        /// </summary>
        private volatile ITournamentGameHooks games;
        private volatile TournamentService service;
        private volatile TournamentHost host;

        public ITournamentGameHooks Games { get => games; set => games = value; }
        public TournamentService Service { get => service; set => service = value; }
        public TournamentHost Host { get => host; set => host = value; }
    }
}
