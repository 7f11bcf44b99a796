/*
 * Makes sure a player with the given name can sign in to the running offline server with the given
 * password hash. It finds the profile by name ignoring case and creates it with an account when
 * there is none. Otherwise it replaces a password that does not match. The entity manager is
 * closed whether or not this succeeds.
 */
using platform.model.entity;
using platform.model.entity.account;

namespace CallersBane.Offline {
    public static class OfflineAccount {
        public static void Ensure(string name, string passwordHash) {
            if (OfflineServer.Status != OfflineServer.State.Running) {
                throw new System.InvalidOperationException("The offline server is not running");
            }
            try {
                var profile = Profile.FindByNameIgnoreCase(name);
                if(profile == null) {
                    profile = new Profile(name, name, name);
                    profile.created = new java.util.GregorianCalendar();
                    profile.created.SetTimeInMillis(platform.util.Time.DatabaseNow());
                    profile.loginDate = new java.util.GregorianCalendar();
                    profile.loginDate.SetTimeInMillis(platform.util.Time.DatabaseNow());
                    // The account is built from the profile that Save returns, not from the
                    // unsaved instance.
                    profile = profile.Save();
                    new AccountEntity(profile, passwordHash).Save();
                } else if(!AccountEntity.IsCorrectPassword(profile, passwordHash)) {
                    // When SetPassword reports that no account was updated, a new account entity
                    // is saved for the existing profile instead.
                    if(!AccountEntity.SetPassword(profile, passwordHash)) {
                        new AccountEntity(profile, passwordHash).Save();
                    }
                }
            } finally {
                Dao.CloseEntityManager();
            }
        }
    }
}
