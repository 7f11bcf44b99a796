using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Signs in with a name and the hash of a password: the password itself never leaves this machine.
/// </summary>
public abstract class LoginMessage : Message {
    public string email;
    public string password;

    protected LoginMessage(string email, string passwordHash) {
        this.email = email;
        this.password = passwordHash;
    }

    /// <summary>
    /// What a sign in sends for a password, and what an account is made with: the lower-case hex of
    /// its SHA-256 over UTF-8.
    /// </summary>
    public static string hashPassword(string password) {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""));
        StringBuilder hex = new StringBuilder(hash.Length * 2);
        foreach (byte b in hash) {
            hex.Append(b.ToString("x2"));
        }
        return hex.ToString();
    }
}

/// <summary>
/// The sign in of a client that has nothing yet: the server sends the card types and the profile
/// before its Ok.
/// </summary>
public class FirstConnectMessage : LoginMessage {
    public FirstConnectMessage(string email, string passwordHash) : base(email, passwordHash) {
    }
}
