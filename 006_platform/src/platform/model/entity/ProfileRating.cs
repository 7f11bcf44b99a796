/*
 * Pairs a profile name with a ranked score for top lists; the constructor leaves gameId unset.
 */
using java.lang;

namespace platform.model.entity
{
    public class ProfileRating
    {
        public string name;
        public int rating;
        public long? gameId;

        public ProfileRating(string name, int rating)
        {
            this.name = name;
            this.rating = rating;
        }
    }
}
