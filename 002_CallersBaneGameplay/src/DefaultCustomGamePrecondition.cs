/*
 * A custom game precondition that never reports errors, for any game id or profile.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DefaultCustomGamePrecondition : CustomGamePrecondition
    {
        public List<string> EvaluateErrors(int? customGameId, int profileId)
        {
            return new List<string>();
        }
    }
}
