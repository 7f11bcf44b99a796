/// <summary>
/// Wrapper holding a single access token string.
/// </summary>
public class AccessToken {
    public string accessToken;

    public AccessToken() {
    }
    public AccessToken(string accessToken) {
        this.accessToken = accessToken;
    }
}
