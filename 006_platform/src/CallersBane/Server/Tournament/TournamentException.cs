using System;

namespace CallersBane.Server.Tournament
{
    /// <summary>A complaint of a command, shown to its author</summary>
    public sealed class TournamentException : Exception
    {
        public TournamentException()
        {
        }

        /// <summary>
        /// The message is shown to the player as it stands, so it should read as a sentence.
        /// </summary>
        public TournamentException(string message) : base(message)
        {
        }

        public TournamentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
