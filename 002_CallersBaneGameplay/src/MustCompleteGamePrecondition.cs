/*
 * Allows a custom game only when the profile has won the level found by author and level name.
 * Otherwise it reports one error message.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class MustCompleteGamePrecondition : CustomGamePrecondition
    {
        public readonly string Author;
        public readonly string Level;

        private readonly ISetupServices services;

        public MustCompleteGamePrecondition(string author, string level, ISetupServices services = null)
        {
            Author = author;
            Level = level;
            this.services = services ?? NoSetupServices.Instance;
        }

        /// <summary>
        /// The checks run in order (author, level, then win) and stop at the first failure, so at
        /// most one message is returned.
        /// </summary>
        public List<string> EvaluateErrors(int? customGameId, int profileId)
        {
            int? author = services.FindProfileIdByName(Author);
            if (!author.HasValue)
            {
                return new List<string>() { "No user named '" + Author + "'." };
            }

            int? customGame = services.FindCustomGame(author.Value, Level);
            if (!customGame.HasValue)
            {
                return new List<string>() { "Can't find the level '" + Level + "'." };
            }

            // An empty list means the check passed.
            if (services.HasWonCustomGame(customGame.Value, profileId))
            {
                return new List<string>(); // valid
            }

            return new List<string>() { "You need to complete the level '" + Level + "' first!" };
        }
    }
}
