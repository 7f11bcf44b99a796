/*
 * Stands for no follow-up game: it gives no custom game id and no errors.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class NoNextGameSetup : NextGameSetup
    {
        public int? CustomGameEntity()
        {
            return null;
        }

        public List<string> EvaluateErrors()
        {
            return new List<string>();
        }
    }
}
