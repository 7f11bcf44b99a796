// Stand-in for the jBCrypt library (org.mindrot.jbcrypt.BCrypt) that the server's account and
// friend entities call: an adapter that hands every call on to the NuGet package BCrypt.Net-Next.
// The package is referenced under the alias BCryptNet, so its root namespace "BCrypt" does not
// hide this class from the entities that import org.mindrot.jbcrypt.
extern alias BCryptNet;

namespace org.mindrot.jbcrypt
{
    public static class BCrypt
    {
        /// <summary>jBCrypt's default cost: 2^10 rounds.</summary>
        private const int DefaultLogRounds = 10;

        public static string Gensalt() => BCryptNet::BCrypt.Net.BCrypt.GenerateSalt(DefaultLogRounds);

        public static string Gensalt(int logRounds) => BCryptNet::BCrypt.Net.BCrypt.GenerateSalt(logRounds);

        public static string Hashpw(string password, string salt) => BCryptNet::BCrypt.Net.BCrypt.HashPassword(password, salt);

        public static bool Checkpw(string plaintext, string hashed) => BCryptNet::BCrypt.Net.BCrypt.Verify(plaintext, hashed);
    }
}
