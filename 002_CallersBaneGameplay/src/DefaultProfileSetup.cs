/*
 * Matches any target and returns the given profile id unchanged.
 */
namespace CallersBane.Gameplay
{
    public class DefaultProfileSetup : ProfileSetup
    {
        public bool IsFor(Target target)
        {
            return true;
        }

        public int GetProfile(int profileId)
        {
            return profileId;
        }
    }
}
