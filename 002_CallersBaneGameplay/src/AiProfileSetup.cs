/*
 * Supplies a profile setup that stores an AI difficulty and a name. It applies only to P2 and
 * returns the given profile id unchanged.
 */
namespace CallersBane.Gameplay
{
    public class AiProfileSetup : ProfileSetup
    {
        private readonly AiDifficulty difficulty;
        private readonly string name;

        public AiProfileSetup(AiDifficulty difficulty, string name)
        {
            this.difficulty = difficulty;
            this.name = name;
        }

        public bool IsFor(Target target)
        {
            return target == Target.P2;
        }

        public int GetProfile(int profileId)
        {
            return profileId;
        }

        public AiDifficulty Difficulty { get { return difficulty; } }
        public string Name { get { return name; } }
    }
}
