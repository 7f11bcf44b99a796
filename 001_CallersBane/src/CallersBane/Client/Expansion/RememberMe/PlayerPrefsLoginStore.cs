/*
 * Keeps a remembered sign in as three PlayerPrefs strings for the server, the user and the
 * password hash, which are written together and deleted together. Load returns a login only when
 * all three are non-empty, so a set that is partly written or cleared reads as nothing remembered.
 */
using UnityEngine;

namespace CallersBane.Client.Expansion.RememberMe
{
    /// <summary>
    /// Where a <see cref="RememberedLogin"/> is kept between sessions — in PlayerPrefs.
    /// </summary>
    public sealed class PlayerPrefsLoginStore : IRememberedLoginStore
    {
        private const string ServerKey = "rememberedServer";
        private const string UserKey = "rememberedUser";
        private const string PasswordHashKey = "rememberedPasswordHash";

        public RememberedLogin Load()
        {
            string server = PlayerPrefs.GetString(ServerKey, string.Empty);
            string user = PlayerPrefs.GetString(UserKey, string.Empty);
            string hash = PlayerPrefs.GetString(PasswordHashKey, string.Empty);
            return server.Length == 0 || user.Length == 0 || hash.Length == 0 ? null : new RememberedLogin(server, user, hash);
        }

        public void Save(RememberedLogin login)
        {
            PlayerPrefs.SetString(ServerKey, login.Server);
            PlayerPrefs.SetString(UserKey, login.User);
            PlayerPrefs.SetString(PasswordHashKey, login.PasswordHash);
            // PlayerPrefs.Save writes the changes to disk at once rather than when the application
            // quits.
            PlayerPrefs.Save();
        }

        public void Clear()
        {
            PlayerPrefs.DeleteKey(ServerKey);
            PlayerPrefs.DeleteKey(UserKey);
            PlayerPrefs.DeleteKey(PasswordHashKey);
            // Flushed as well, so a forgotten login stays forgotten even if the game stops before
            // it quits normally.
            PlayerPrefs.Save();
        }
    }
}
