/*
 * Names a follow-up custom game by author and level name and resolves it through the setup
 * services. Both methods look up the author first and then the level, and they repeat these
 * lookups on every call.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class AuthorLevelNextGameSetup : NextGameSetup
    {
        public readonly string Author;
        public readonly string Level;

        private readonly ISetupServices services;

        public AuthorLevelNextGameSetup(string author, string level, ISetupServices services = null)
        {
            Author = author;
            Level = level;
            this.services = services ?? NoSetupServices.Instance;
        }

        /// <summary>
        /// Returns at most one message. A missing author stops the check before the level is
        /// searched, and an empty list means both were found.
        /// </summary>
        public List<string> EvaluateErrors()
        {
            int? authorProfileId = services.FindProfileIdByName(Author);
            if (!authorProfileId.HasValue)
            {
                return new List<string>() { "No user named '" + Author + "'." };
            }

            if (!services.FindCustomGame(authorProfileId.Value, Level).HasValue)
            {
                return new List<string>() { "Can't find the level '" + Level + "'." };
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns null when either the author or the level cannot be found.
        /// </summary>
        public int? CustomGameEntity()
        {
            int? authorProfileId = services.FindProfileIdByName(Author);
            if (!authorProfileId.HasValue)
            {
                return null;
            }
            return services.FindCustomGame(authorProfileId.Value, Level);
        }
    }
}
