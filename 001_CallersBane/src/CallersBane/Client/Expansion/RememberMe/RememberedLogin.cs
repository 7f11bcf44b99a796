namespace CallersBane.Client.Expansion.RememberMe
{
    /// <summary>
    /// What remembering a caller's sign in over two sessions takes. The <see cref="PasswordHash"/> is what
    /// is kept rather than the password itself.
    /// </summary>
    public sealed class RememberedLogin
    {
        /// <summary>
        /// Values are taken as given; PlayerPrefsLoginStore treats an empty one as no login.
        /// </summary>
        public RememberedLogin(string server, string user, string passwordHash)
        {
            Server = server;
            User = user;
            PasswordHash = passwordHash;
        }

        public string Server { get; }
        public string User { get; }
        public string PasswordHash { get; }
    }
}
