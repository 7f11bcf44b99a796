/*
 * Wraps a user id string; the internal parameterless constructor leaves the id null.
 */
namespace platform.service.friend
{
    public class User
    {
        private string id;

        internal User()
        {
        }

        public User(string id)
        {
            this.id = id;
        }

        public string GetId()
        {
            return id;
        }
    }
}
