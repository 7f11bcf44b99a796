/*
 * Stores one bcrypt password hash per profile in the accounts table, keyed by profile id, with the
 * system profile mapped to id 0. Checks compare a candidate against the stored hash, and setters
 * hash new passwords with a fresh salt.
 */
using javax.persistence;
using org.mindrot.jbcrypt;

namespace platform.model.entity.account
{
  [Entity]
  [Table("accounts")]
  public class AccountEntity : BaseEntity<int?>
  {
    private const int SYSTEM_PROFILE_ID = 0;

    public static bool IsCorrectPassword(Profile profile, string password)
    {
      // The system profile is always checked against row 0, whatever its own id.
      int? profileId = profile.IsSystemProfile() ? SYSTEM_PROFILE_ID : profile.Id();

      AccountEntity account = dao.FindById(profileId);
      // A profile without an account row is rejected rather than throwing.
      if (account == null)
        return false;

      return BCrypt.Checkpw(password, account.password);
    }

    [Id]
    [Column("profile_id")]
    internal int? profileId;
    internal string password;

    public AccountEntity()
    {
    }

    public AccountEntity(Profile profile, string password) : this(profile.Id().Value, password)
    {
    }

    private AccountEntity(int profileId, string password)
    {
      this.profileId = profileId;
      // Only the salted hash is stored in the field, never the plain text.
      this.password = BCrypt.Hashpw(password, BCrypt.Gensalt());
    }

    public override int? Id()
    {
      return profileId;
    }

    public AccountEntity Save()
    {
      return dao.Save(this);
    }

    /// <summary>
    /// Returns false and creates nothing when the profile has no account row.
    /// </summary>
    public static bool SetPassword(Profile profile, string password)
    {
      AccountEntity account = dao.FindById(profile.Id());
      if (account == null)
        return false;

      account.password = BCrypt.Hashpw(password, BCrypt.Gensalt());
      account.Save();

      return true;
    }

    public static void SetSystemPassword(string password)
    {
      AccountEntity account = dao.FindById(SYSTEM_PROFILE_ID);
      // The system account row is created on first use.
      if (account == null) {
        new AccountEntity(SYSTEM_PROFILE_ID, password).Save();
        return;
      }

      account.password = BCrypt.Hashpw(password, BCrypt.Gensalt());
    }

    private static Dao<AccountEntity, int?> dao = new Dao<AccountEntity, int?>();
  }
}
